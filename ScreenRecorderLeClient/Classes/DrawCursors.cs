/*
 * Builds WPF cursors from bitmaps by reading the icon info of the bitmap's icon handle, setting a
 * new hotspot, marking it as a cursor and rebuilding it as a native handle wrapped for WPF. The
 * bitmap comes either from an application resource or from a square outline drawn at run time. The
 * hand cursor is built once, on first use. SafeIconHandle frees its icon through DestroyIcon and
 * treats 0 or -1 as an invalid handle.
 */
using System;
using System.Drawing.Drawing2D;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32.SafeHandles;

namespace ScreenRecorderLeClient.Classes
{
    public static class DrawCursors
    {
        /// <summary>
        /// Lazy, so the resource is read only when Hand is first asked for; the hotspot (12, 12) is
        /// in image pixels.
        /// </summary>
        private static Lazy<Cursor> hand = new Lazy<Cursor>(() => CreateBmpCursor(new Uri("Images/Cursor/hand.png", UriKind.Relative), 12, 12));

        public static Cursor CreateBmpCursor(System.Drawing.Bitmap bmp, uint xHotSpot, uint yHotSpot)
        {
            IconInfo iconInfo;

            // If the icon info can't be read, the plain arrow cursor is returned instead.
            if (!NativeMethods.GetIconInfo(bmp.GetHicon(), out iconInfo)) return Cursors.Arrow;

            iconInfo.xHotspot = xHotSpot;
            iconInfo.yHotspot = yHotSpot;
            // With fIcon false, CreateIconIndirect builds a cursor, so the hotspot set above takes
            // effect.
            iconInfo.fIcon = false;
            return CursorInteropHelper.Create(NativeMethods.CreateIconIndirect(ref iconInfo));
        }

        public static Cursor CreateBmpCursor(Uri uri, uint xHotSpot, uint yHotSpot)
        {
            using (var bmp = new System.Drawing.Bitmap(Application.GetResourceStream(uri).Stream))
            {
                return CreateBmpCursor(bmp, xHotSpot, yHotSpot);
            }
        }

        public static Cursor CreateBmpCursor(uint width, uint height, uint border, SolidColorBrush brush)
        {
            // The bitmap is widened by the border on each side so the pen stroke fits; for
            // example, 20x20 with border 2 gives a 24x24 bitmap.
            using (var bmp = new System.Drawing.Bitmap((int)width + (int)border * 2, (int)height + (int)border * 2))
            {
                using (var graph = System.Drawing.Graphics.FromImage(bmp))
                {
                    graph.SmoothingMode = SmoothingMode.HighQuality;

                    graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    var color = brush.Color;

                    using (var pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), border))
                    {
                        graph.DrawRectangle(pen, border, border, width, height);
                        graph.Flush();
                    }
                }

                // This puts the hotspot at the square's centre: 20 / 2 + 2 = 12 for the example
                // above.
                return CreateBmpCursor(bmp, width / 2 + border, height / 2 + border);
            }
        }

        public static Cursor Hand => hand.Value;
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public class SafeIconHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeIconHandle()
            : base(true)
        {

        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.DestroyIcon(this.handle);
        }
    }
}
