// Stand-in for CefSharp's WinForms browser: no page is fetched, drawn or scripted. A load sets the
// address and raises the events a load raises; it paints the address and the zoom, and hands the
// keys pressed on it to the keyboard handler, as CEF does.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private double zoomLevel;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            BackColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public string Address { get; private set; }
        public bool IsBrowserInitialized { get; private set; }
        public IKeyboardHandler KeyboardHandler { get; set; }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        // No page script runs here, so there is never a console message.
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage { add { } remove { } }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (IsBrowserInitialized) return;
            IsBrowserInitialized = true;
            Load(Address);
        }

        public void Load(string url)
        {
            Address = url;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            // A page without a title of its own is titled by its address.
            TitleChanged?.Invoke(this, new TitleChangedEventArgs(url));
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(new MainFrame()));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
            Invalidate();
        }

        public void Reload(bool ignoreCache) { Load(Address); }

        public void SetZoomLevel(double level)
        {
            zoomLevel = level;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // CEF's zoom level: each step is a factor of 1.2, level 0 is 100%.
            string zoom = Math.Round(100 * Math.Pow(1.2, zoomLevel)) + "%";
            TextRenderer.DrawText(e.Graphics, Address + "\n" + zoom, Font, ClientRectangle, Color.DimGray,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || KeyboardHandler == null) return;
            var flags = (e.Control ? CefEventFlags.ControlDown : 0) | (e.Shift ? CefEventFlags.ShiftDown : 0)
                      | (e.Alt ? CefEventFlags.AltDown : 0);
            bool shortcut = false;
            e.Handled = KeyboardHandler.OnPreKeyEvent(this, null, KeyType.RawKeyDown, (int)e.KeyCode, 0, flags, false, ref shortcut);
        }

        private class MainFrame : IFrame
        {
            public bool IsMain { get { return true; } }
        }
    }
}
