/*
 * Draws tooltip text itself in its own Font: Show keeps the text so the Popup handler can size the
 * window from it, and the Draw handler paints background, border and the text inset by 3 pixels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PQA_PC
{
    /// <summary>
    /// A ToolTip drawn with its own font, either sized to its text or with a fixed Size.
    /// </summary>
    public class CustomizedToolTip : ToolTip
    {
        public Font Font { get; set; } = SystemFonts.DefaultFont;
        public bool AutoSize { get; set; } = true;
        public Size Size { get; set; }
        private string _text = "";

        public CustomizedToolTip()
        {
            OwnerDraw = true;
            Popup += (s, e) =>
            {
                // With AutoSize, text measuring 100 by 14 gives a 108 by 20 tip; otherwise the
                // fixed Size is used.
                e.ToolTipSize = AutoSize
                    ? TextRenderer.MeasureText(_text, Font) + new Size(8, 6)
                    : Size;
            };
            Draw += (s, e) =>
            {
                e.DrawBackground();
                e.DrawBorder();
                TextRenderer.DrawText(e.Graphics, e.ToolTipText, Font, new Point(e.Bounds.X + 3, e.Bounds.Y + 3), SystemColors.InfoText);
            };
        }

        public new void Show(string text, IWin32Window window, int x, int y)
        {
            _text = text;
            base.Show(text, window, x, y);
        }
    }
}
