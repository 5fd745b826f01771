/*
 * Hosts an embedded Chromium browser in a borderless window with a custom top bar of navigation,
 * zoom, full-screen and window buttons. The constructor builds the bar and the browser and sends
 * browser events back to the UI thread through SafeInvoke. Since the window has no border,
 * overrides of the window procedure, the creation parameters and resizing supply dragging and edge
 * resizing. The fullScreen flag and WindowState together decide padding, hit testing, dragging and
 * maximizing, and ToggleFullScreen re-runs OnResize itself after it flips the flag. Zoom, window
 * size and the maximized state are read from AppConfig at startup and written back when they
 * change or when the window closes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace TalleTro.Launcher
{
    internal class MainForm : Form
    {
        /// <summary>
        /// Height of the custom bar; the button layout, the logo placement and the bottom divider
        /// line are all measured from it.
        /// </summary>
        private const int BarHeight = 42;
        /// <summary>
        /// Width in pixels of the invisible resize strip along each edge; it is used both as the
        /// form padding in the normal state and as the hit-test distance in WndProc.
        /// </summary>
        private const int Grip = 5;

        private readonly Panel bar = new Panel();
        private readonly Panel loadingLine = new Panel();
        private readonly ToolButton maxButton;
        private ChromiumWebBrowser browser;
        private readonly Label zoomLabel = new Label();
        /// <summary>
        /// Zoom percentage, always clamped by ZoomTo to the range 50–200.
        /// </summary>
        private int zoom;
        private bool fullScreen;
        /// <summary>
        /// Set before a programmatic restart so that OnFormClosing skips the exit confirmation.
        /// </summary>
        private bool closingConfirmed;
        /// <summary>
        /// The WindowState captured when entering full screen, so that leaving it can re-maximize
        /// the window.
        /// </summary>
        private FormWindowState stateBeforeFull = FormWindowState.Normal;
        /// <summary>
        /// Guards OnShown so that the start-maximized step and FirstPaint happen only once.
        /// </summary>
        private bool firstShown;

        public event EventHandler FirstPaint;

        public MainForm()
        {
            Text = "TalleTro";
            Icon = Resources.AppIcon;
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Theme.Bar;
            DoubleBuffered = true;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(1000, 640);
            // Stored sizes below the minimum are raised to it, so a width of 800 in the config
            // opens at 1000.
            Size = new Size(Math.Max(1000, AppConfig.WindowWidth), Math.Max(640, AppConfig.WindowHeight));
            Padding = new Padding(1);
            KeyPreview = true;

            // Barra personalizada
            bar.Dock = DockStyle.Top;
            bar.Height = BarHeight;
            bar.BackColor = Theme.Bar;
            bar.Paint += PaintBar;
            bar.MouseDown += DragWindow;
            bar.DoubleClick += delegate { ToggleMaximize(); };
            // Gives the bar its full width before docking lays it out, because AddRight computes
            // positions as bar.Width minus the running offset; the Right anchor then keeps those
            // buttons in place on resize.
            bar.SetBounds(0, 0, ClientSize.Width, BarHeight);

            // Left-side buttons start at 196, just past the logo, title and separator that
            // PaintBar draws up to x = 188.
            int left = 196, right = 0;
            left = AddLeft(new ToolButton("\uE80F", "Início"), left, delegate { if (ConfirmLeave()) browser.Load(AppConfig.HomeUrl); });
            left = AddLeft(new ToolButton("\uE72C", "Atualizar"), left, delegate { ReloadPage(false); });
            var recharge = new ToolButton("\uE8C7", "Recarga");
            recharge.Accent = true;
            left = AddLeft(recharge, left, delegate { Browser.OpenExternal(AppConfig.RechargeUrl); });
            left = AddLeft(new ToolButton("\uE74D", "Limpar cache"), left, delegate { ClearCache(); });

            var closeButton = new ToolButton("\uE8BB", "");
            closeButton.Danger = true;
            closeButton.Square = true;
            closeButton.Size = new Size(46, BarHeight);
            // Right-side controls are added from the window edge inward: close takes offset 46 and
            // returns 48, maximize takes 94 and returns 96, and minimize takes 142 and returns
            // 144.
            right = AddRight(closeButton, right, delegate { Close(); });
            maxButton = new ToolButton("\uE922", "");
            maxButton.Square = true;
            maxButton.Size = new Size(46, BarHeight);
            right = AddRight(maxButton, right, delegate { ToggleMaximize(); });
            var minButton = new ToolButton("\uE921", "");
            minButton.Square = true;
            minButton.Size = new Size(46, BarHeight);
            right = AddRight(minButton, right, delegate { WindowState = FormWindowState.Minimized; });

            // Zoom e configurações à esquerda dos botões de janela
            right += 8;
            right = AddRight(new ToolButton("\uE713", ""), right, delegate { OpenSettings(); }, "Configurações");
            right = AddRight(new ToolButton("\uE740", ""), right, delegate { ToggleFullScreen(); }, "Tela cheia (F11)");
            right += 6;
            right = AddRight(new ToolButton("\uE710", ""), right, delegate { ZoomBy(10); }, "Aumentar zoom (Ctrl +)");
            zoomLabel.AutoSize = false;
            zoomLabel.Size = new Size(46, BarHeight);
            zoomLabel.TextAlign = ContentAlignment.MiddleCenter;
            zoomLabel.ForeColor = Theme.Text;
            zoomLabel.Font = Theme.UiFont;
            zoomLabel.BackColor = Color.Transparent;
            zoomLabel.Cursor = Cursors.Hand;
            zoomLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The label is placed like an AddRight call but without the 2-pixel gap, so the
            // zoom-out button sits flush against it.
            right += zoomLabel.Width;
            zoomLabel.Location = new Point(bar.Width - right, 0);
            zoomLabel.Click += delegate { ZoomTo(100); };
            new ToolTip().SetToolTip(zoomLabel, "Clique para voltar a 100%");
            bar.Controls.Add(zoomLabel);
            right = AddRight(new ToolButton("\uE738", ""), right, delegate { ZoomBy(-10); }, "Diminuir zoom (Ctrl -)");

            // Barra de carregamento discreta abaixo da barra
            loadingLine.Dock = DockStyle.Top;
            loadingLine.Height = 2;
            loadingLine.BackColor = Theme.Gold;
            loadingLine.Visible = false;

            // Navegador
            browser = Browser.Create(AppConfig.StartUrl ?? AppConfig.HomeUrl, this);
            browser.Dock = DockStyle.Fill;
            // CefSharp raises these events off the UI thread, so each handler that touches
            // controls goes through SafeInvoke.
            browser.LoadingStateChanged += (s, e) => SafeInvoke(() =>
            {
                loadingLine.Visible = e.IsLoading;
            });
            browser.TitleChanged += (s, e) => SafeInvoke(() =>
            {
                Text = WindowTitle(e.Title);
                bar.Invalidate();
            });
            browser.FrameLoadEnd += (s, e) =>
            {
                // Zoom is re-applied after every main-frame load, and this also applies a zoom
                // that was set before the browser had finished initializing.
                if (e.Frame.IsMain) SafeInvoke(ApplyZoom);
            };
            browser.ConsoleMessage += (s, e) =>
            {
                if (e.Level == LogSeverity.Error)
                    AppConfig.Log("console: " + e.Message + " (" + e.Source + ":" + e.Line + ")");
            };

            // The adding order decides docking: the bar takes the top edge, the loading line sits
            // under it and the browser fills the remaining space.
            Controls.Add(browser);
            Controls.Add(loadingLine);
            Controls.Add(bar);

            zoom = AppConfig.Zoom;
            UpdateZoomLabel();
        }

        private int AddLeft(ToolButton b, int x, Action click)
        {
            // Vertically centres the button inside the bar; the return value advances x by the
            // button width plus a 4-pixel gap.
            b.Location = new Point(x, (BarHeight - b.Height) / 2);
            b.Click += delegate { click(); };
            bar.Controls.Add(b);
            return x + b.Width + 4;
        }

        private int AddRight(ToolButton b, int r, Action click, string tip = null)
        {
            // r is the running distance from the bar's right edge; a button that is as tall as the
            // bar is pinned at y = 0 instead of being centred.
            r += b.Width;
            b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            b.Location = new Point(bar.Width - r, b.Height >= BarHeight ? 0 : (BarHeight - b.Height) / 2);
            b.Click += delegate { click(); };
            if (tip != null) new ToolTip().SetToolTip(b, tip);
            bar.Controls.Add(b);
            return r + 2;
        }

        private void PaintBar(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.DrawImage(Resources.Logo, new Rectangle(10, 5, 44, 32));
            // Profile 1 shows only the title, centred over the whole bar height; other profiles
            // stack the title over a smaller "Conta N" line.
            if (AppConfig.Profile == 1)
                TextRenderer.DrawText(g, "TalleTro", Theme.Title, new Rectangle(58, 0, 132, BarHeight), Theme.Gold,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            else
            {
                TextRenderer.DrawText(g, "TalleTro", Theme.Title, new Rectangle(58, 3, 132, 20), Theme.Gold,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                TextRenderer.DrawText(g, "Conta " + AppConfig.Profile, Theme.UiFont, new Rectangle(58, 22, 132, 16), Theme.Muted,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            using (var pen = new Pen(Theme.BarLine))
            {
                g.DrawLine(pen, 0, BarHeight - 1, bar.Width, BarHeight - 1);
                // Vertical separator between the branding area and the first left-side button.
                g.DrawLine(pen, 188, 10, 188, BarHeight - 10);
            }
        }

        private static string WindowTitle(string page)
        {
            // Conta 1 não mostra o número: continua sendo a janela "normal".
            string name = AppConfig.Profile == 1 ? "TalleTro" : ("TalleTro (Conta " + AppConfig.Profile + ")");
            // For profile 2 and the page "Loja", this yields "TalleTro (Conta 2) - Loja"; an empty
            // or null title leaves just the name.
            return string.IsNullOrEmpty(page) ? name : name + " - " + page;
        }

        public void SafeInvoke(Action a)
        {
            // Calls that arrive after disposal are dropped; off-thread calls are queued with
            // BeginInvoke and do not wait for completion.
            if (IsDisposed) return;
            if (InvokeRequired) { BeginInvoke(a); return; }
            a();
        }

        // Janela sem bordas: arrastar e bordas para redimensionar
        [DllImport("user32.dll")] private static extern bool ReleaseCapture();
        [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private void DragWindow(object sender, MouseEventArgs e)
        {
            // Ignores a press that is part of a double click so that bar.DoubleClick can toggle
            // maximize, and does nothing in full screen; otherwise it releases capture and sends a
            // message to the form's own handle so that the system handles the drag.
            if (e.Button != MouseButtons.Left || e.Clicks > 1 || fullScreen) return;
            ReleaseCapture();
            SendMessage(Handle, 0xA1, (IntPtr)2, IntPtr.Zero);
        }

        protected override CreateParams CreateParams
        {
            // Adds one extra style bit to the base parameters; it is read only when the window
            // handle is created.
            get { var cp = base.CreateParams; cp.Style |= 0x00020000; return cp; }
        }

        protected override void WndProc(ref Message m)
        {
            // The base result is kept unless the cursor lies inside the Grip strip of a normal,
            // non-full-screen window, in which case the corner or edge code is substituted.
            base.WndProc(ref m);
            if (m.Msg == 0x84 && WindowState == FormWindowState.Normal && !fullScreen)
            {
                // The low and high words of LParam are read as signed screen coordinates, so
                // negative positions on monitors left of or above the primary one convert
                // correctly.
                Point p = PointToClient(new Point((short)((int)m.LParam.ToInt64() & 0xFFFF), (int)m.LParam.ToInt64() >> 16));
                bool left = p.X <= Grip, right = p.X >= ClientSize.Width - Grip;
                bool top = p.Y <= Grip, bottom = p.Y >= ClientSize.Height - Grip;
                // Corners are tested before single edges, so a point within 5 pixels of both the
                // top and left edges counts as the top-left corner.
                if (top && left) m.Result = (IntPtr)13;
                else if (top && right) m.Result = (IntPtr)14;
                else if (bottom && left) m.Result = (IntPtr)16;
                else if (bottom && right) m.Result = (IntPtr)17;
                else if (left) m.Result = (IntPtr)10;
                else if (right) m.Result = (IntPtr)11;
                else if (top) m.Result = (IntPtr)12;
                else if (bottom) m.Result = (IntPtr)15;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The Grip padding leaves a strip of the form itself uncovered by child controls,
            // which is what lets WndProc receive edge hits; maximized and full-screen windows need
            // no strip.
            Padding = (WindowState == FormWindowState.Normal && !fullScreen) ? new Padding(Grip) : Padding.Empty;
            // OnResize already runs while the constructor sets Size, before maxButton has been
            // assigned.
            if (maxButton != null)
            {
                maxButton.Glyph = WindowState == FormWindowState.Maximized ? "\uE923" : "\uE922";
                maxButton.Invalidate();
            }
        }

        private void ToggleMaximize()
        {
            if (fullScreen) return;
            if (WindowState == FormWindowState.Maximized) WindowState = FormWindowState.Normal;
            else
            {
                // Limits the maximized size to the working area of the screen the window is on, so
                // the borderless window does not cover the taskbar.
                MaximizedBounds = Screen.FromHandle(Handle).WorkingArea;
                WindowState = FormWindowState.Maximized;
            }
        }

        public void ToggleFullScreen()
        {
            if (!fullScreen)
            {
                stateBeforeFull = WindowState;
                fullScreen = true;
                bar.Visible = false;
                // The window is forced to the normal state before taking the whole screen's
                // bounds, and the bar is hidden so the browser fills everything.
                WindowState = FormWindowState.Normal;
                Bounds = Screen.FromHandle(Handle).Bounds;
            }
            else
            {
                fullScreen = false;
                bar.Visible = true;
                WindowState = FormWindowState.Normal;
                // Leaving full screen restores the configured size, centred on the screen, rather
                // than the previous bounds, and then re-maximizes if the window was maximized
                // before.
                Size = new Size(Math.Max(1000, AppConfig.WindowWidth), Math.Max(640, AppConfig.WindowHeight));
                CenterToScreen();
                if (stateBeforeFull == FormWindowState.Maximized) ToggleMaximize();
            }
            // Called explicitly because flipping fullScreen changes the padding rule even when no
            // resize event follows.
            OnResize(EventArgs.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyPreview lets the form see Escape first, but only in full screen.
            if (e.KeyCode == Keys.Escape && fullScreen)
            {
                ToggleFullScreen();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!firstShown)
            {
                firstShown = true;
                // Runs after the window is shown because ToggleMaximize needs the handle to find
                // the current screen.
                if (AppConfig.StartMaximized) ToggleMaximize();
                if (FirstPaint != null) FirstPaint(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Matches any address that contains a path such as "/app/jogar/42", ignoring case.
        /// </summary>
        private static readonly Regex GameUrl = new Regex(@"/app/jogar/\d+", RegexOptions.IgnoreCase);

        private bool OnGameScreen()
        {
            string url = browser != null ? browser.Address : null;
            return url != null && GameUrl.IsMatch(url);
        }

        private bool ConfirmLeave()
        {
            // No prompt is shown off the game screen or when ConfirmExit is disabled; in those
            // cases navigation always proceeds.
            if (!OnGameScreen() || !AppConfig.ConfirmExit) return true;
            return MessageBox.Show(this, "Você será desconectado do jogo. Deseja continuar?",
                "TalleTro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void ReloadPage(bool ignoreCache)
        {
            if (!ConfirmLeave()) return;
            browser.Reload(ignoreCache);
        }

        private void ClearCache()
        {
            if (MessageBox.Show(this,
                "O jogo vai reiniciar e apagar os arquivos baixados (cache). Use se o jogo estiver travando, " +
                "com tela branca ou sem atualizar.\n\nDeseja continuar?",
                "TalleTro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            try
            {
                System.IO.Directory.CreateDirectory(AppConfig.DataDir);
                // A failure to write the flag is ignored and the restart still happens.
                System.IO.File.WriteAllText(AppConfig.ClearCacheFlag, DateTime.Now.ToString("s"));
            }
            catch { }
            closingConfirmed = true;
            // Starts a new copy of this executable with --aguardar and the current profile, so
            // that Program.TakeProfile waits up to 20 s for this window's mutex instead of picking
            // another profile.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Application.ExecutablePath)
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                // --aguardar: o novo processo espera esta janela liberar a conta antes de usá-la.
                Arguments = "--aguardar --perfil=" + AppConfig.Profile
            });
            Close();
        }

        private void OpenSettings()
        {
            using (var form = new SettingsForm())
            {
                // The cache is cleared only when the dialog returns OK, but ResetZoom is honoured
                // whatever the result.
                if (form.ShowDialog(this) == DialogResult.OK && form.ClearCacheRequested) ClearCache();
                if (form.ResetZoom) ZoomTo(100);
            }
        }

        public void ZoomBy(int delta) { ZoomTo(zoom + delta); }

        public void ZoomTo(int percent)
        {
            // Example: ZoomBy(10) at 200 stays 200 and ZoomTo(30) becomes 50; every change is
            // saved straight away.
            zoom = Math.Max(50, Math.Min(200, percent));
            AppConfig.Zoom = zoom;
            AppConfig.Save();
            UpdateZoomLabel();
            ApplyZoom();
        }

        private void ApplyZoom()
        {
            // The browser's level is the base-1.2 logarithm of the scale, so 120% gives 1, 100%
            // gives 0 and 50% gives about -3.8.
            if (browser == null || !browser.IsBrowserInitialized) return;
            // CefSharp converte o nivel logaritmicamente (ChromeIncrement = 1.2, base 100)
            browser.SetZoomLevel(Math.Log(zoom / 100.0) / Math.Log(1.2));
        }

        private void UpdateZoomLabel()
        {
            zoomLabel.Text = zoom + "%";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The prompt appears only for user-initiated closes that were not already confirmed by
            // a restart.
            if (!closingConfirmed && e.CloseReason == CloseReason.UserClosing && AppConfig.ConfirmExit)
            {
                string msg = OnGameScreen() ? "Você será desconectado do jogo. Deseja sair?" : "Deseja fechar o TalleTro?";
                if (MessageBox.Show(this, msg, "TalleTro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Size is saved only in the normal, non-full-screen state, so maximized or full-screen
            // dimensions never replace the restored size; full screen counts as not maximized.
            if (WindowState == FormWindowState.Normal && !fullScreen)
            {
                AppConfig.WindowWidth = Width;
                AppConfig.WindowHeight = Height;
            }
            AppConfig.StartMaximized = WindowState == FormWindowState.Maximized;
            AppConfig.Save();
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Errors while disposing the browser or shutting down CEF are swallowed so that
            // closing is not interrupted.
            try { browser.Dispose(); Cef.Shutdown(); } catch { }
        }
    }
}
