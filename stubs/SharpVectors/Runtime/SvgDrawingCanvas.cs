// Stand-in for the SharpVectors SVG renderer: the canvas an SVG is drawn on.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace SharpVectors.Runtime
{
    /// <summary>
    /// Holds the drawings an SVG was converted to; the stand-in converts none.
    /// </summary>
    public class SvgDrawingCanvas : Canvas
    {
        public IEnumerable<Drawing> DrawObjects { get; } = Array.Empty<Drawing>();
    }
}
