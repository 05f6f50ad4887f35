/*
 * Converts the cursor's position from device pixels to 96-DPI units using the screen's DPI. At 144
 * DPI, a cursor at x 300 gives 300 * 96 / 144 = 200.
 */
using System;
using System.Drawing;

namespace PentaVPN.Helper
{
    public static class ScaleParseHelper
    {
        /// <summary>The mouse cursor's screen position in WPF units (1/96 inch).</summary>
        public static void getMouseCursorPosition(out Point position)
        {
            using var screen = Graphics.FromHwnd(IntPtr.Zero);
            var cursor = System.Windows.Forms.Control.MousePosition;
            position = new Point((int)(cursor.X * 96 / screen.DpiX), (int)(cursor.Y * 96 / screen.DpiY));
        }
    }
}
