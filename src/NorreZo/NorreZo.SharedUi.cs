using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorreZo
{
    // Ghosted dotted grip used to move a toolbar or other compact header area.
    public sealed class HeaderGrip : Control
    {
        public HeaderGrip()
        {
            // UserPaint and SupportsTransparentBackColor must be on before BackColor is set to
            // Transparent, or the setter throws.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.SizeAll;
            Width = 8;
            Height = 40;
            Margin = new Padding(4, 0, 0, 0);
            Anchor = AnchorStyles.None;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Dots are drawn in two columns every 5 pixels, starting 6 pixels down; the last row
            // starts at most 4 pixels above the bottom. At the default height of 40 that gives
            // seven rows (6, 11, ... 36).
            using (var dot = new SolidBrush(Color.FromArgb(150, 128, 128, 128)))
                for (int y = 6; y <= Height - 4; y += 5) { e.Graphics.FillRectangle(dot, 1, y, 2, 2); e.Graphics.FillRectangle(dot, 5, y, 2, 2); }
        }
    }

    // The hotkey's spelled-out, user-facing form (e.g. "CTRL+SHIFT+8").
    public static class HotkeyLabel
    {
        /// <summary>
        /// Production hotkeys use Ctrl+Shift and others use Alt. The key is always upper-cased, so
        /// 'h' gives "CTRL+SHIFT+H".
        /// </summary>
        public static string Upper(char key, bool production)
        {
            return (production ? "CTRL+SHIFT+" : "ALT+") + char.ToUpperInvariant(key);
        }
        public static string Mixed(char key, bool production)
        {
            return (production ? "Ctrl+Shift+" : "Alt+") + char.ToUpperInvariant(key);
        }
    }
}
