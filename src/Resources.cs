using System.Drawing;
using System.IO;

namespace TalleTro.Launcher
{
    /// <summary>
    /// The art embedded in the exe (Art/): the window's icon and the logo of the bar and splash.
    /// </summary>
    internal static class Resources
    {
        public static readonly Icon AppIcon = new Icon(Open("icon.ico"));
        public static readonly Image Logo = Image.FromStream(Open("logo.png"));

        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("TalleTro.Launcher.Art." + name);
        }
    }
}
