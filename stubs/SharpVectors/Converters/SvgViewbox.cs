// Stand-in for the SharpVectors SVG renderer: it reads no SVG, so the canvas it builds holds no
// drawings.
using SharpVectors.Runtime;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharpVectors.Converters
{
    /// <summary>
    /// A Viewbox whose Child is rebuilt as a SvgDrawingCanvas for Source whenever Source changes.
    /// </summary>
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(Uri), typeof(SvgViewbox), new PropertyMetadata(null, (d, e) => ((SvgViewbox)d).OnSettingsChanged()));

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Rebuilds Child; a derived class adjusts the new drawings after calling this.
        /// </summary>
        protected virtual void OnSettingsChanged()
        {
            Child = new SvgDrawingCanvas();
        }
    }
}
