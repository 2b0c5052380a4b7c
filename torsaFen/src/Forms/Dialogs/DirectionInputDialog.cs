/*
 * Offers a clockwise or counter-clockwise choice and blocks inside its constructor until the user
 * closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Asks for the turn direction, shown modally by the constructor. Value is true for clockwise.
    /// </summary>
    public class DirectionInputDialog : Form
    {
        /// <summary>
        /// Stays Cancel unless Confirm is clicked; Esc runs the cancel button, and the window's
        /// close box leaves the default.
        /// </summary>
        public DialogResult Result { get; private set; } = DialogResult.Cancel;
        /// <summary>
        /// Defaults to clockwise and is written only on Confirm.
        /// </summary>
        public bool Value { get; private set; } = true;

        public DirectionInputDialog()
        {
            FixedDialog.Setup(this, "Turn direction", new Size(260, 120));

            var clockwise = new RadioButton { Text = "Clockwise", Checked = true, Location = new Point(10, 10), Size = new Size(240, 22) };
            var counterClockwise = new RadioButton { Text = "Counter-clockwise", Location = new Point(10, 36), Size = new Size(240, 22) };
            var ok = new DarkButton { Text = "Confirm", Location = new Point(90, 82), Size = new Size(75, 26) };
            var cancel = new DarkButton { Text = "Cancel", Location = new Point(175, 82), Size = new Size(75, 26) };
            ok.Click += (s, e) => { Value = clockwise.Checked; Result = DialogResult.OK; Close(); };
            cancel.Click += (s, e) => { Result = DialogResult.Cancel; Close(); };
            Controls.AddRange(new Control[] { clockwise, counterClockwise, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            // Blocks here, so the caller's new expression returns only after the dialog is closed.
            ShowDialog();
        }
    }
}
