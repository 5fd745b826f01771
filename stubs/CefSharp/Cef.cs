// Stand-in for CefSharp's start-up and shared types: no Chromium process is started; Initialize
// only creates the cache folder, as CEF does.
using System.IO;
using CefSharp.WinForms;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// In this stub, calling this again after Initialize or Shutdown just succeeds again,
        /// unlike CefSharp, which lets Chromium be initialised only once per process.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.CachePath)) Directory.CreateDirectory(settings.CachePath);
            IsInitialized = true;
            return true;
        }

        public static void Shutdown() { IsInitialized = false; }
    }

    public enum LogSeverity { Info, Warning, Error }

    public enum KeyType { RawKeyDown, KeyUp, Char }

    [System.Flags]
    public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8 }

    public interface IWebBrowser { }

    public interface IBrowser { }

    public interface IFrame { bool IsMain { get; } }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);

        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings
    {
        public string CachePath { get; set; }
    }
}
