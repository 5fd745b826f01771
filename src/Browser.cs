using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace TalleTro.Launcher
{
    /// <summary>
    /// Creates the page view, with CEF started once per process on the profile's own cache, and
    /// opens pages outside the launcher.
    /// </summary>
    internal static class Browser
    {
        public static ChromiumWebBrowser Create(string url, MainForm form)
        {
            if (!Cef.IsInitialized)
            {
                // Cada conta tem seu próprio cache (login e arquivos), e duas janelas nunca dividem um
                string cache = Path.Combine(AppConfig.DataDir, "Cache", "Perfil" + AppConfig.Profile);
                // Limpar cache reiniciou este perfil: a pasta só pode ser apagada antes do CEF abri-la
                if (File.Exists(AppConfig.ClearCacheFlag))
                    try
                    {
                        if (Directory.Exists(cache)) Directory.Delete(cache, true);
                        File.Delete(AppConfig.ClearCacheFlag);
                    }
                    catch (Exception ex) { AppConfig.Log("limpar cache: " + ex.Message); }
                Cef.Initialize(new CefSettings { CachePath = cache });
            }
            return new ChromiumWebBrowser(url) { KeyboardHandler = new KeyboardHandler(form) };
        }

        public static void OpenExternal(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { AppConfig.Log("abrir " + url + ": " + ex.Message); }
        }

        /// <summary>
        /// The page holds the keyboard focus, and its keys never reach the form: the window's
        /// shortcuts are taken here. CEF calls it off the UI thread.
        /// </summary>
        private class KeyboardHandler : IKeyboardHandler
        {
            private readonly MainForm form;

            public KeyboardHandler(MainForm form) { this.form = form; }

            public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
                int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
            {
                if (type != KeyType.RawKeyDown) return false;
                bool ctrl = (modifiers & CefEventFlags.ControlDown) != 0;
                Action action = null;
                switch ((Keys)windowsKeyCode)
                {
                    case Keys.F11: action = form.ToggleFullScreen; break;
                    case Keys.F5: action = () => form.ReloadPage(ctrl); break;
                    case Keys.Oemplus:
                    case Keys.Add: if (ctrl) action = () => form.ZoomBy(10); break;
                    case Keys.OemMinus:
                    case Keys.Subtract: if (ctrl) action = () => form.ZoomBy(-10); break;
                }
                if (action == null) return false;
                form.SafeInvoke(action);
                return true;
            }

            public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
                int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
            {
                return false;
            }
        }
    }
}
