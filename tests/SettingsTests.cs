/*
 * Tests that AppConfig keeps its settings in config.ini under DataDir across restarts, and that
 * SettingsForm saves only when closed with OK. Restart stands in for a new process by running
 * AppConfig's static constructor again. Each test deletes the file and restarts at the end, so
 * later tests see the defaults.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TalleTro.Launcher.Tests
{
    public class SettingsTests
    {
        internal static readonly string ConfigFile = Path.Combine(AppConfig.DataDir, "config.ini");

        // Reads the settings file again, as the next start does.
        internal static void Restart() { typeof(AppConfig).TypeInitializer.Invoke(null, null); }

        [Fact]
        public void SettingsComeBackAtTheNextStartAndBadValuesKeepTheDefault()
        {
            Directory.CreateDirectory(AppConfig.DataDir);
            // A bad number ("muito") and a line without '=' ("lixo"); the test expects Zoom to
            // stay at 100 while the valid lines still load.
            File.WriteAllLines(ConfigFile, new[] { "WindowWidth=1300", "Zoom=muito", "ConfirmExit=False", "lixo" });
            Restart();
            Assert.Equal(1300, AppConfig.WindowWidth);
            Assert.Equal(100, AppConfig.Zoom);
            Assert.False(AppConfig.ConfirmExit);

            // Values changed and saved here must survive a restart.
            AppConfig.Zoom = 130;
            AppConfig.StartMaximized = true;
            AppConfig.Save();
            Restart();
            Assert.Equal(130, AppConfig.Zoom);
            Assert.True(AppConfig.StartMaximized);
            File.Delete(ConfigFile);
            Restart();
        }

        /// <summary>
        /// Shown fires inside ShowDialog's modal loop, so the click closes the dialog and
        /// ShowDialog returns. A null confirm leaves the checkbox as loaded from AppConfig.
        /// </summary>
        private static SettingsForm Answer(string button, bool? confirm)
        {
            var form = new SettingsForm();
            form.Shown += delegate
            {
                if (confirm.HasValue) form.Controls.OfType<CheckBox>().Single().Checked = confirm.Value;
                form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
            form.ShowDialog();
            return form;
        }

        [Fact]
        public void SettingsDialogSavesOnOkOnlyAndAsksForTheCacheClear()
        {
            AppConfig.ConfirmExit = true;
            // Cancel with the box unticked must leave ConfirmExit true.
            Assert.Equal(DialogResult.Cancel, Answer("Cancelar", false).DialogResult);
            Assert.True(AppConfig.ConfirmExit);

            Assert.Equal(DialogResult.OK, Answer("OK", false).DialogResult);
            Assert.False(AppConfig.ConfirmExit);
            // Restarting proves OK wrote the value to disk and not only to memory.
            Restart();
            Assert.False(AppConfig.ConfirmExit);

            // The cache button alone has to close the dialog with OK.
            var form = Answer("Limpar cache e reiniciar", null);
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.True(form.ClearCacheRequested);
            File.Delete(ConfigFile);
            Restart();
        }
    }
}
