/*
 * Templated level meter that exposes Foreground, MinValue, MaxValue and CurrentValue as dependency
 * properties. Each change to CurrentValue animates a ProgressBar taken from the template towards
 * the new value over 0.2 seconds. The bar is found in OnApplyTemplate, so value changes that
 * arrive before the template is applied move nothing. The code here never reads MinValue or
 * MaxValue; only the template can use them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ScreenRecorderLeClient.Views
{
    public class VolumeIndictor : System.Windows.Controls.Control
    {
        /// <summary>
        /// Null until OnApplyTemplate finds the template part, and kept as the old bar if a later
        /// template lacks that part.
        /// </summary>
        internal ProgressBar CurrentValueBar;
        public static readonly DependencyProperty ForegroundProperty;
        public static readonly DependencyProperty MinValueProperty;
        public static readonly DependencyProperty MaxValueProperty;
        public static readonly DependencyProperty CurrentValueProperty;
        static VolumeIndictor()
        {
            ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(VolumeIndictor), new PropertyMetadata(Brushes.AliceBlue));
            MinValueProperty = DependencyProperty.Register("MinValue", typeof(float), typeof(VolumeIndictor), new PropertyMetadata(0F));
            // MaxValue also defaults to 0, so both bounds start at 0 until they are set.
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(float), typeof(VolumeIndictor), new PropertyMetadata(0F));
            // Only CurrentValue has a change callback; the other properties drive nothing from
            // code.
            CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(float), typeof(VolumeIndictor), new FrameworkPropertyMetadata(0F, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(CurrentValueChangedCallback)));
            // Makes WPF look up the default style keyed by this type, and that style's template
            // must supply the progress bar named PRAT_VisualProgressBar.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VolumeIndictor), new FrameworkPropertyMetadata(typeof(VolumeIndictor)));

        }
        public Brush Foreground
        {
            get
            {
                return (Brush)GetValue(ForegroundProperty);
            }
            set
            {
                SetValue(ForegroundProperty, value);
            }
        }
        public float MinValue
        {
            get
            {
                return (float)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }
        public float MaxValue
        {
            get
            {
                return (float)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }
        public float CurrentValue
        {
            get
            {
                return (float)GetValue(CurrentValueProperty);
            }
            set
            {
                SetValue(CurrentValueProperty, value);
            }
        }
        public static void CurrentValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VolumeIndictor volumeBar = d as VolumeIndictor;
            // A value set before the template has been applied is skipped here, and the bar then
            // keeps its own value until the next change.
            if (volumeBar != null && volumeBar.CurrentValueBar != null)
            {
                // No From value is set, so each animation starts from whatever the bar shows at
                // that moment; for example, a new level of 0.5 makes the bar glide from its
                // current value to 0.5 in 0.2 seconds.
                DoubleAnimation doubleAnimation = new DoubleAnimation((float)e.NewValue, new Duration(TimeSpan.FromSeconds(0.2)));
                // SnapshotAndReplace takes over from the running animation at its current value, so
                // rapid level updates stay smooth, and the replaced clock is let go; composed
                // clocks would pile up for as long as levels arrive.
                volumeBar.CurrentValueBar.BeginAnimation(ProgressBar.ValueProperty, doubleAnimation, HandoffBehavior.SnapshotAndReplace);
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName searches the applied template by name, and the as cast gives null if the
            // part is missing or is not a ProgressBar.
            ProgressBar visualProgressBar = Template.FindName("PRAT_VisualProgressBar", this) as ProgressBar;
            if (visualProgressBar != null)
            {
                this.CurrentValueBar = visualProgressBar;
            }
        }
    }
}
