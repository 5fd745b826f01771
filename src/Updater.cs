using System;
using System.IO;
using System.Reflection;

namespace TalleTro.Launcher
{
    /// <summary>
    /// The running version, and the clean-up of what an update replaced: a file in use is renamed
    /// to .old while it runs, and deleted at a later start.
    /// </summary>
    internal static class Updater
    {
        public static readonly string Current = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public static void CleanupPrevious()
        {
            string[] files;
            try { files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.old", SearchOption.AllDirectories); }
            catch (Exception ex) { AppConfig.Log("limpeza: " + ex.Message); return; }
            foreach (string file in files)
                // Ainda em uso: fica para a próxima vez
                try { File.Delete(file); } catch { }
        }
    }
}
