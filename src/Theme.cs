using System.Drawing;

namespace TalleTro.Launcher
{
    /// <summary>
    /// Colours and fonts of the title bar and dialogs: a dark bar with gold accents.
    /// </summary>
    internal static class Theme
    {
        public static readonly Color Bar = Color.FromArgb(22, 20, 18);
        public static readonly Color BarLine = Color.FromArgb(60, 52, 38);
        public static readonly Color Gold = Color.FromArgb(212, 172, 60);
        public static readonly Color Text = Color.FromArgb(228, 224, 216);
        public static readonly Color Muted = Color.FromArgb(150, 142, 128);
        public static readonly Color Hover = Color.FromArgb(46, 42, 36);
        public static readonly Color Pressed = Color.FromArgb(64, 58, 48);
        public static readonly Color Danger = Color.FromArgb(196, 43, 28);

        public static readonly Font UiFont = new Font("Segoe UI", 9f);
        public static readonly Font Title = new Font("Segoe UI", 12f, FontStyle.Bold);
        // The glyphs (\uE80F, \uE72C, ...) are the codes of this Windows icon font.
        public static readonly Font Icons = new Font("Segoe MDL2 Assets", 10f);
    }
}
