/*
 * Shows the machine GUID read-only with an entry box for the activation key. Activate sends both
 * to LicenseValidator; only an accepted key re-enables MainView and closes the form. Exit ends the
 * whole application. InitializeComponent copies _guid into TXT_Guid, so _guid must be set before
 * it runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;

namespace torsaFen.GDCommon.Lic
{
    /// <summary>
    /// Activation window: shows the machine GUID and takes an activation key. The main window
    /// stays disabled until the licence server accepts the key.
    /// </summary>
    public class LicenseForm : Form
    {
        private readonly string _guid;
        private TextBox TXT_Guid;
        private TextBox TXT_Key;
        private DarkLabel LBL_Status;
        private DarkButton BTN_Activate;
        private DarkButton BTN_Exit;

        public LicenseForm(string guid)
        {
            _guid = guid;
            InitializeComponent();
            // The main window is shown after this form; stay on top of it where no window manager keeps TopMost.
            var mainView = MainView.GetInstance();
            if (mainView != null)
                mainView.Shown += (s, e) => BringToFront();
        }

        private void InitializeComponent()
        {
            var colors = ColorTheme.Colors[ColorTheme.ColorScheme.Night];
            Text = "Licence activation";
            ClientSize = new Size(420, 200);
            BackColor = colors.BackColor;
            ForeColor = colors.ForeColor;
            ShowInTaskbar = true;

            var title = new DarkLabel { Text = "This copy is not activated.", Location = new Point(12, 10), Size = new Size(396, 20), Font = new Font(Font, FontStyle.Bold) };
            var guidLabel = new DarkLabel { Text = "Machine GUID:", Location = new Point(12, 38), Size = new Size(396, 18) };
            TXT_Guid = new TextBox { Text = _guid, ReadOnly = true, Location = new Point(12, 58), Size = new Size(396, 20) };
            var keyLabel = new DarkLabel { Text = "Activation key:", Location = new Point(12, 86), Size = new Size(396, 18) };
            TXT_Key = new TextBox { Location = new Point(12, 106), Size = new Size(396, 20) };
            LBL_Status = new DarkLabel { Location = new Point(12, 132), Size = new Size(396, 20), ForeColor = Color.Red };
            BTN_Activate = new DarkButton { Text = "Activate", Location = new Point(242, 160), Size = new Size(80, 28) };
            BTN_Exit = new DarkButton { Text = "Exit", Location = new Point(328, 160), Size = new Size(80, 28) };
            BTN_Activate.Click += BTN_Activate_Click;
            BTN_Exit.Click += (s, e) => Application.Exit();
            Controls.AddRange(new Control[] { title, guidLabel, TXT_Guid, keyLabel, TXT_Key, LBL_Status, BTN_Activate, BTN_Exit });
            AcceptButton = BTN_Activate;
            ActiveControl = TXT_Key;
        }

        private void BTN_Activate_Click(object sender, EventArgs e)
        {
            LBL_Status.Text = "Asking the licence server...";
            Cursor = Cursors.WaitCursor;
            // Repaints now so the status text and wait cursor appear before the activation call
            // blocks the UI thread until the server answers.
            Refresh();
            // The key is trimmed, so spaces around a pasted key are not sent.
            bool accepted = LicenseValidator.Instance().Activate(_guid, TXT_Key.Text.Trim());
            Cursor = Cursors.Default;
            if (!accepted)
            {
                LBL_Status.Text = "Activation refused by the licence server.";
                return;
            }
            var mainView = MainView.GetInstance();
            if (mainView != null)
                mainView.Enabled = true;
            Close();
        }
    }
}
