/*
 * UI tests that drive SplashForm and MainForm on the stubbed CefSharp. Open sets AppConfig before
 * it builds the form. Pump runs the message loop until a condition holds, and Press hands a key to
 * the page's keyboard handler the way CEF would. The tests cover the window title, zoom and reload
 * keys, full screen, the minimum window size kept on close, and a per-profile cache clear.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Xunit;

namespace TalleTro.Launcher.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// DoEvents handles pending messages so the forms can make progress. The last assert fails
        /// the test after 5 s instead of letting it hang.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000) Application.DoEvents();
            Assert.True(done());
        }

        private static ChromiumWebBrowser Page(Form form) { return form.Controls.OfType<ChromiumWebBrowser>().Single(); }

        /// <summary>
        /// Finds the title bar as the only Panel 42 px high, so it depends on MainForm keeping that
        /// height.
        /// </summary>
        private static Panel Bar(Form form) { return form.Controls.OfType<Panel>().Single(p => p.Height == 42); }

        // As CEF hands a key pressed on the page over to the launcher.
        private static bool Press(ChromiumWebBrowser page, Keys key, bool ctrl = false)
        {
            bool shortcut = false;
            // True means the handler used the key; the isKeyboardShortcut output is not checked,
            // and no browser is passed.
            return page.KeyboardHandler.OnPreKeyEvent(page, null, KeyType.RawKeyDown, (int)key, 0,
                ctrl ? CefEventFlags.ControlDown : CefEventFlags.None, false, ref shortcut);
        }

        private static MainForm Open(int profile, string startUrl = null)
        {
            // Set before the form is built, so the new form sees them.
            AppConfig.Profile = profile;
            AppConfig.StartUrl = startUrl;
            AppConfig.ConfirmExit = false;
            var form = new MainForm();
            form.Show();
            // Waits until the page is ready, since the tests send keys to it right away.
            Pump(() => Page(form).IsBrowserInitialized);
            return form;
        }

        [Fact]
        public void SplashHandsOverToTheMainWindowOnTheHomePage()
        {
            AppConfig.Profile = 2;
            AppConfig.StartUrl = null;
            AppConfig.ConfirmExit = false;
            var ctx = new ApplicationContext();
            var splash = new SplashForm(ctx);
            ctx.MainForm = splash;
            splash.Show();
            // The splash is expected to put a MainForm in its place as the context's main form and
            // dispose itself.
            Pump(() => ctx.MainForm is MainForm);
            Assert.True(splash.IsDisposed);
            Assert.Equal(AppConfig.HomeUrl, Page(ctx.MainForm).Address);
            // Profile 2 adds "(Conta 2)" to the title, while profile 1 gets none (see the next
            // test).
            Assert.Equal("TalleTro (Conta 2) - " + AppConfig.HomeUrl, ctx.MainForm.Text);
            ctx.MainForm.Close();
        }

        [Fact]
        public void PageKeysZoomReloadAndToggleFullScreen()
        {
            var form = Open(1, AppConfig.Site + "app/jogar/7");
            var page = Page(form);
            Assert.Equal("TalleTro - " + AppConfig.Site + "app/jogar/7", form.Text);
            Label zoom = Bar(form).Controls.OfType<Label>().Single();

            // Ctrl with the plus key is expected to zoom in by 10 points, from 100 to 110, and
            // save the value to AppConfig.Zoom.
            Assert.True(Press(page, Keys.Oemplus, true));
            Assert.Equal("110%", zoom.Text);
            Assert.Equal(110, AppConfig.Zoom);
            // Twenty steps of 10 down from 110 would pass zero, so the expected 50% shows the zoom
            // stopping at 50.
            for (int i = 0; i < 20; i++) Press(page, Keys.Subtract, true);
            Assert.Equal("50%", zoom.Text);
            // Without Ctrl the key belongs to the page.
            Assert.False(Press(page, Keys.Oemplus));
            // OnClick is protected, so it is called by reflection to stand for a click on the zoom
            // label, which should reset it to 100%.
            zoom.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(zoom, new object[] { EventArgs.Empty });
            Assert.Equal("100%", zoom.Text);

            int loads = 0;
            // Counts finished loads; Ctrl+F5 and F5 are each expected to reload once.
            page.LoadingStateChanged += (s, e) => { if (!e.IsLoading) loads++; };
            Assert.True(Press(page, Keys.F5, true));
            Assert.True(Press(page, Keys.F5));
            Assert.Equal(2, loads);

            // F11 must hide the title bar; the second press must bring it back along with the
            // saved window size.
            Assert.True(Press(page, Keys.F11));
            Assert.False(Bar(form).Visible);
            Press(page, Keys.F11);
            Assert.True(Bar(form).Visible);
            Assert.Equal(new Size(AppConfig.WindowWidth, AppConfig.WindowHeight), form.Size);
            form.Close();
        }

        [Fact]
        public void SavedSizeIsRaisedToTheMinimumAndKeptOnClose()
        {
            AppConfig.WindowWidth = 800;
            AppConfig.WindowHeight = 500;
            var form = Open(1);
            // A saved 800×500 is expected to be raised to at least 1000×640.
            Assert.Equal(new Size(1000, 640), form.Size);
            form.Size = new Size(1100, 700);
            form.Close();
            // Closing should save the new size; the restart proves it was written to disk.
            SettingsTests.Restart();
            Assert.Equal(1100, AppConfig.WindowWidth);
            Assert.Equal(700, AppConfig.WindowHeight);
            File.Delete(SettingsTests.ConfigFile);
            SettingsTests.Restart();
        }

        [Fact]
        public void ClearCacheFlagEmptiesOnlyThatProfilesCache()
        {
            // Resets the stub's IsInitialized, so Browser.Create starts from an uninitialised Cef,
            // the state in which the test expects the flag to be handled.
            Cef.Shutdown();
            string mine = Path.Combine(AppConfig.DataDir, "Cache", "Perfil5"), other = Path.Combine(AppConfig.DataDir, "Cache", "Perfil6");
            foreach (string dir in new[] { mine, other })
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "f"), "");
            }
            AppConfig.Profile = 5;
            // With the flag present for profile 5, the test expects Perfil5 emptied, Perfil6
            // untouched and the flag deleted.
            File.WriteAllText(AppConfig.ClearCacheFlag, "");
            Browser.Create(AppConfig.HomeUrl, null).Dispose();
            Assert.False(File.Exists(AppConfig.ClearCacheFlag));
            Assert.False(File.Exists(Path.Combine(mine, "f")));
            Assert.True(File.Exists(Path.Combine(other, "f")));
            // Removes the folder the test made for the other profile.
            Directory.Delete(other, true);
        }
    }
}
