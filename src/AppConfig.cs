using System;
using System.IO;

namespace TalleTro.Launcher
{
    /// <summary>
    /// The game's addresses, the profile this process took, the settings shared by all profiles and
    /// the log.
    /// </summary>
    internal static class AppConfig
    {
        public const string Site = "https://talletro.com.br/";
        public const string HomeUrl = Site + "app/";
        public const string RechargeUrl = Site + "app/recarga";

        // Set by Program from --url=, only for addresses on Site.
        public static string StartUrl;
        public static int Profile;

        public static readonly string DataDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalleTro");
        private static readonly string SettingsFile = Path.Combine(DataDir, "config.ini");
        private static readonly string LogFile = Path.Combine(DataDir, "launcher.log");

        // Um aviso por perfil: limpar o cache de uma conta não apaga o das outras
        public static string ClearCacheFlag { get { return Path.Combine(DataDir, "limpar-cache-" + Profile); } }

        public static int WindowWidth = 1200;
        public static int WindowHeight = 720;
        public static int Zoom = 100;
        public static bool StartMaximized;
        public static bool ConfirmExit = true;

        static AppConfig()
        {
            if (!File.Exists(SettingsFile)) return;
            foreach (string line in File.ReadAllLines(SettingsFile))
            {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string value = line.Substring(eq + 1).Trim();
                int n;
                bool b;
                // A value that does not parse leaves the default in place.
                switch (line.Substring(0, eq).Trim())
                {
                    case "WindowWidth": if (int.TryParse(value, out n)) WindowWidth = n; break;
                    case "WindowHeight": if (int.TryParse(value, out n)) WindowHeight = n; break;
                    case "Zoom": if (int.TryParse(value, out n)) Zoom = n; break;
                    case "StartMaximized": if (bool.TryParse(value, out b)) StartMaximized = b; break;
                    case "ConfirmExit": if (bool.TryParse(value, out b)) ConfirmExit = b; break;
                }
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllLines(SettingsFile, new[]
            {
                "WindowWidth=" + WindowWidth,
                "WindowHeight=" + WindowHeight,
                "Zoom=" + Zoom,
                "StartMaximized=" + StartMaximized,
                "ConfirmExit=" + ConfirmExit
            });
        }

        public static void Log(string message)
        {
            try
            {
                Directory.CreateDirectory(DataDir);
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            // Várias janelas escrevem ao mesmo tempo, e o log é chamado pelos próprios tratadores de erro
            catch { }
        }
    }
}
