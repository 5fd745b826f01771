using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalleTro.Launcher
{
    /// <summary>
    /// Shown while the main window and its browser are created; hands the application context over
    /// to the main window once that one has painted.
    /// </summary>
    internal class SplashForm : Form
    {
        private readonly ApplicationContext context;

        public SplashForm(ApplicationContext context)
        {
            this.context = context;
            Text = "TalleTro";
            Icon = Resources.AppIcon;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 200);
            BackColor = Theme.Bar;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            e.Graphics.DrawImage(Resources.Logo, new Rectangle((ClientSize.Width - 88) / 2, 32, 88, 64));
            TextRenderer.DrawText(e.Graphics, "TalleTro", Theme.Title, new Rectangle(0, 104, ClientSize.Width, 30), Theme.Gold, flags);
            TextRenderer.DrawText(e.Graphics, "Carregando...", Theme.UiFont, new Rectangle(0, 140, ClientSize.Width, 20), Theme.Muted, flags);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Pinta antes de criar a janela principal, que demora (abre o navegador)
            Update();
            var main = new MainForm();
            main.FirstPaint += delegate
            {
                // O processo passa a viver enquanto a janela principal estiver aberta
                context.MainForm = main;
                Close();
            };
            main.Show();
        }
    }
}
