/*
 * Shows a modal settings dialog. It edits the confirm-exit option and sets two request flags that
 * the owner reads after ShowDialog returns. The checkbox value is written to AppConfig and saved
 * only in OnFormClosed, and only when the dialog closes with OK. The clear-cache button sets its
 * flag and closes the dialog with OK at once. The zoom button only sets its flag, which stays set
 * even if the dialog is then cancelled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalleTro.Launcher
{
    /// <summary>
    /// The gear button's dialog. MainForm carries out the cache clear and the zoom reset that it
    /// asks for.
    /// </summary>
    internal class SettingsForm : Form
    {
        /// <summary>
        /// Kept as a field because OnFormClosed reads its final state.
        /// </summary>
        private readonly CheckBox confirmExit = new CheckBox();

        /// <summary>
        /// Set only by the clear-cache button, which also closes the dialog.
        /// </summary>
        public bool ClearCacheRequested { get; private set; }
        /// <summary>
        /// Set by the zoom button; nothing clears it again for this dialog instance.
        /// </summary>
        public bool ResetZoom { get; private set; }

        public SettingsForm()
        {
            Text = "Configurações";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 172);
            BackColor = Theme.Bar;
            ForeColor = Theme.Text;
            Font = Theme.UiFont;

            confirmExit.Text = "Confirmar antes de fechar ou sair do jogo";
            // Starts from the saved value, so pressing OK without touching it saves the same value
            // again.
            confirmExit.Checked = AppConfig.ConfirmExit;
            confirmExit.SetBounds(16, 14, 308, 24);
            Controls.Add(confirmExit);

            var clear = AddButton("Limpar cache e reiniciar", 16, 50, 308);
            clear.Click += delegate
            {
                ClearCacheRequested = true;
                // Setting DialogResult on a modal form closes it, so this click also runs the OK
                // branch of OnFormClosed with the current checkbox state.
                DialogResult = DialogResult.OK;
            };
            var zoom = AddButton("Voltar o zoom para 100%", 16, 86, 308);
            zoom.Click += delegate
            {
                ResetZoom = true;
                // Disabled after one click, since the flag can't be unset.
                zoom.Enabled = false;
            };
            // As AcceptButton, Enter clicks OK, and the button's own DialogResult closes the
            // dialog with OK.
            AcceptButton = AddButton("OK", 160, 132, 80);
            ((Button)AcceptButton).DialogResult = DialogResult.OK;
            // Esc clicks Cancelar; closing with the title-bar X also leaves DialogResult as
            // Cancel, so neither saves.
            CancelButton = AddButton("Cancelar", 244, 132, 80);
            ((Button)CancelButton).DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Builds a flat, themed button 28 px high at the given spot and adds it to the form.
        /// </summary>
        private Button AddButton(string text, int x, int y, int width)
        {
            var b = new Button { Text = text, FlatStyle = FlatStyle.Flat, BackColor = Theme.Hover };
            b.FlatAppearance.BorderColor = Theme.BarLine;
            b.SetBounds(x, y, width, 28);
            Controls.Add(b);
            return b;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Cancelar deixa a configuração como estava
            if (DialogResult == DialogResult.OK)
            {
                AppConfig.ConfirmExit = confirmExit.Checked;
                AppConfig.Save();
            }
            base.OnFormClosed(e);
        }
    }
}
