/*
 * Draws a half-transparent watermark over a Control as an adorner, offset by the control's margin
 * plus padding. The watermark is centered for ItemsControls other than ComboBox. It ignores hit
 * tests and is visible only while the adorned element is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace ScreenRecorderLeClient.Views.Tools
{
    class WatermarkAdorner : Adorner
    {

        private readonly ContentPresenter contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            // Clicks and hovers pass through to the control underneath.
            IsHitTestVisible = false;

            // Margin plus padding lines the watermark up with where the control's own content
            // starts.
            contentPresenter = new ContentPresenter
            {
                Content = watermark,
                Opacity = 0.5,
                Margin = new Thickness(Control.Margin.Left + Control.Padding.Left,
                                       Control.Margin.Top + Control.Padding.Top, 0, 0)
            };

            if (Control is ItemsControl && !(Control is ComboBox))
            {
                contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // IsVisible true becomes Visible and false becomes Collapsed, so the watermark hides
            // together with the control.
            var binding = new Binding("IsVisible") { Source = adornedElement, Converter = new BooleanToVisibilityConverter() };
            SetBinding(VisibilityProperty, binding);
        }
        protected override int VisualChildrenCount
        {
            get
            {
                // The ContentPresenter is the only visual child.
                return 1;
            }
        }
        private Control Control
        {
            get
            {
                // The cast throws for an element that is not a Control. The constructor already
                // reads this property, so such an adorner cannot be built.
                return (Control)AdornedElement;
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            // The index is not checked, since VisualChildrenCount allows only index 0.
            return contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measuring against the control's rendered size and returning that size makes the
            // adorner cover the control exactly.
            contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
