using System;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;
using torsaFen.GDCommon;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Yes/No question shown modally by the constructor. Yes gives DialogResult.Yes; No or closing
    /// the window gives DialogResult.Abort.
    /// </summary>
    public class ConfirmationDialog : Form
    {
        public DialogResult Result { get; private set; } = DialogResult.Abort;

        public ConfirmationDialog(string title, string text, string yesText, string noText)
            : this(title, text, yesText, noText, ColorTheme.Colors[ColorTheme.ColorScheme.Night].BackColor)
        {
        }

        protected ConfirmationDialog(string title, string text, string yesText, string noText, Color backColor)
        {
            FixedDialog.Setup(this, title, new Size(360, 120));
            BackColor = backColor;

            var label = new DarkLabel { Text = text, Location = new Point(10, 10), Size = new Size(340, 60) };
            // Empty captions fall back to Yes and No.
            var yes = new DarkButton { Text = String.IsNullOrEmpty(yesText) ? "Yes" : yesText, Location = new Point(190, 82), Size = new Size(75, 26) };
            var no = new DarkButton { Text = String.IsNullOrEmpty(noText) ? "No" : noText, Location = new Point(275, 82), Size = new Size(75, 26) };
            yes.Click += (s, e) => { Result = DialogResult.Yes; Close(); };
            no.Click += (s, e) => { Result = DialogResult.Abort; Close(); };
            Controls.AddRange(new Control[] { label, yes, no });
            CancelButton = no;
            ShowDialog();
        }
    }

    /// <summary> The same question on a red background, for dangerous actions. </summary>
    public class RedConfirmationDialog : ConfirmationDialog
    {
        public RedConfirmationDialog(string title, string text, string yesText, string noText)
            : base(title, text, yesText, noText, Color.FromArgb(150, 20, 20))
        {
        }
    }
}
