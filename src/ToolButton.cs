/*
 * Custom-painted title-bar button. It draws an icon glyph in Theme.Icons and, when Text is not
 * empty, a label in Theme.UiFont to its right. The mouse overrides keep the hover and pressed
 * flags and call Invalidate, so OnPaint redraws the background: nothing when idle, otherwise a
 * rounded or square fill. The size is fixed once in the constructor from the measured text, so
 * changing Text later does not resize the button. Clicks come from the base Control.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TalleTro.Launcher
{
    /// <summary>
    /// A button of the title bar: an icon-font glyph, and a text beside it when it has one. Sized
    /// from its content, 32 px high.
    /// </summary>
    internal class ToolButton : Control
    {
        /// <summary>
        /// Width of the glyph cell, and also where the label starts.
        /// </summary>
        private const int GlyphWidth = 32;
        /// <summary>
        /// pressed is cleared on leave as well, so dragging off the button drops the pressed look.
        /// </summary>
        private bool hover, pressed;

        public string Glyph { get; set; }
        /// <summary>
        /// Accent, Danger and Square are read only in OnPaint and don't call Invalidate, so set
        /// them before the first paint.
        /// </summary>
        public bool Accent { get; set; }
        public bool Danger { get; set; }
        public bool Square { get; set; }

        public ToolButton(string glyph, string text)
        {
            Glyph = glyph;
            Text = text;
            // Double buffering keeps the repaint after each Invalidate from flickering.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            // O foco fica na página, onde os atalhos de teclado são lidos
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Theme.Bar;
            Cursor = Cursors.Hand;
            int width = GlyphWidth;
            // For example, text measuring 40 px gives 32 + 40 + 6 = 78 px wide, and empty text
            // gives a 32 px square.
            if (text.Length > 0) width += TextRenderer.MeasureText(text, Theme.UiFont).Width + 6;
            Size = new Size(width, 32);
        }

        protected override void OnMouseEnter(System.EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(System.EventArgs e) { hover = pressed = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { pressed = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // When neither flag is set, no fill is drawn and the Theme.Bar BackColor shows.
            if (hover || pressed)
                using (var brush = new SolidBrush(Danger ? Theme.Danger : pressed ? Theme.Pressed : Theme.Hover))
                {
                    if (Square) g.FillRectangle(brush, ClientRectangle);
                    else
                        using (var path = new GraphicsPath())
                        {
                            // Rounded corners of radius 6
                            int d = 12, r = Width - d - 1, b = Height - d - 1;
                            path.AddArc(0, 0, d, d, 180, 90);
                            path.AddArc(r, 0, d, d, 270, 90);
                            path.AddArc(r, b, d, d, 0, 90);
                            path.AddArc(0, b, d, d, 90, 90);
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.FillPath(brush, path);
                        }
                }
            // White applies only on hover, the case where the danger fill is drawn behind it.
            Color fore = Danger && hover ? Color.White : Accent ? Theme.Gold : Theme.Text;
            var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
            // With no label the glyph is centred across the whole width; with a label it stays in
            // the first 32 px.
            TextRenderer.DrawText(g, Glyph, Theme.Icons, new Rectangle(0, 0, Text.Length > 0 ? GlyphWidth : Width, Height),
                fore, flags | TextFormatFlags.HorizontalCenter);
            if (Text.Length > 0)
                TextRenderer.DrawText(g, Text, Theme.UiFont, new Rectangle(GlyphWidth - 4, 0, Width - GlyphWidth + 4, Height), fore, flags);
        }
    }
}
