// Stand-in for the HandyControl library: a dialog shown as an overlay inside a window.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HandyControl.Controls
{
    /// <summary>
    /// Covers the panel that carries the matching Dialog.Token with a dimmed layer holding a new
    /// control, until Close removes it.
    /// </summary>
    public class Dialog : Border
    {
        private static readonly Dictionary<string, DependencyObject> Containers = new Dictionary<string, DependencyObject>();

        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is string token) Containers[token] = d;
            }));

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        public static Dialog Show<T>(string token) where T : UIElement, new()
        {
            if (!(Containers.TryGetValue(token, out var container) && container is Panel panel))
            {
                throw new InvalidOperationException($"No panel carries Dialog.Token \"{token}\".");
            }
            var content = new T();
            if (content is FrameworkElement element)
            {
                element.HorizontalAlignment = HorizontalAlignment.Center;
                element.VerticalAlignment = VerticalAlignment.Center;
            }
            var dialog = new Dialog { Child = content, Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            // Spans every row and column and sits above every sibling, so nothing under it takes clicks.
            Grid.SetRowSpan(dialog, int.MaxValue);
            Grid.SetColumnSpan(dialog, int.MaxValue);
            Panel.SetZIndex(dialog, int.MaxValue);
            panel.Children.Add(dialog);
            return dialog;
        }

        public void Close() => (Parent as Panel)?.Children.Remove(this);
    }
}
