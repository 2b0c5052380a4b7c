// Stand-in for the dark-theme WinForms control and docking library: dark message box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;
using DarkUI.Controls;

namespace DarkUI.Forms
{
    public enum DarkDialogButton
    {
        Ok,
        Close,
        OkCancel,
        YesNo,
        YesNoCancel,
        AbortRetryIgnore,
        RetryCancel
    }

    // Modal box with an icon, the message and a row of buttons; returns the pressed button's result.
    public class DarkMessageBox : Form
    {
        private DialogResult _lastResult;

        public static DialogResult ShowError(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            // Shows the Windows system icon, here and in ShowWarning and ShowInformation, while
            // DarkUI's box shows images bundled with the library.
            return ShowBox(message, caption, SystemIcons.Error, buttons);
        }

        public static DialogResult ShowWarning(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return ShowBox(message, caption, SystemIcons.Warning, buttons);
        }

        public static DialogResult ShowInformation(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return ShowBox(message, caption, SystemIcons.Information, buttons);
        }

        private static DialogResult ShowBox(string message, string caption, Icon icon, DarkDialogButton buttons)
        {
            using (var box = new DarkMessageBox(message, caption, icon, buttons))
            {
                DialogResult result = box.ShowDialog();
                // Closing the window without a button counts as the last button (No, Cancel, Close...).
                if (result == DialogResult.Cancel || result == DialogResult.None)
                    result = box._lastResult;
                return result;
            }
        }

        private static List<KeyValuePair<string, DialogResult>> ButtonsOf(DarkDialogButton buttons)
        {
            var ok = new KeyValuePair<string, DialogResult>("Ok", DialogResult.OK);
            var cancel = new KeyValuePair<string, DialogResult>("Cancel", DialogResult.Cancel);
            var yes = new KeyValuePair<string, DialogResult>("Yes", DialogResult.Yes);
            var no = new KeyValuePair<string, DialogResult>("No", DialogResult.No);
            var retry = new KeyValuePair<string, DialogResult>("Retry", DialogResult.Retry);
            switch (buttons)
            {
                case DarkDialogButton.Close: return new List<KeyValuePair<string, DialogResult>> { new KeyValuePair<string, DialogResult>("Close", DialogResult.Cancel) };
                case DarkDialogButton.OkCancel: return new List<KeyValuePair<string, DialogResult>> { ok, cancel };
                case DarkDialogButton.YesNo: return new List<KeyValuePair<string, DialogResult>> { yes, no };
                case DarkDialogButton.YesNoCancel: return new List<KeyValuePair<string, DialogResult>> { yes, no, cancel };
                case DarkDialogButton.AbortRetryIgnore:
                    return new List<KeyValuePair<string, DialogResult>> { new KeyValuePair<string, DialogResult>("Abort", DialogResult.Abort), retry, new KeyValuePair<string, DialogResult>("Ignore", DialogResult.Ignore) };
                case DarkDialogButton.RetryCancel: return new List<KeyValuePair<string, DialogResult>> { retry, cancel };
                default: return new List<KeyValuePair<string, DialogResult>> { ok };
            }
        }

        /// <summary>
        /// Lays out its own icon, label and buttons on a plain Form, while in DarkUI the message
        /// box derives from DarkDialog.
        /// </summary>
        private DarkMessageBox(string message, string caption, Icon icon, DarkDialogButton buttons)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;

            const int margin = 12, buttonWidth = 80, buttonHeight = 26;
            Size textSize = TextRenderer.MeasureText(message ?? "", Font, new Size(420, 0), TextFormatFlags.WordBreak);
            var picture = new PictureBox { Image = icon.ToBitmap(), Location = new Point(margin, margin), Size = new Size(32, 32) };
            var label = new DarkLabel
            {
                Text = message,
                Location = new Point(margin * 2 + 32, margin),
                Size = new Size(textSize.Width + 4, Math.Max(textSize.Height, 32)),
                TextAlign = textSize.Height <= 32 ? ContentAlignment.MiddleLeft : ContentAlignment.TopLeft
            };
            Controls.Add(picture);
            Controls.Add(label);

            var list = ButtonsOf(buttons);
            int rowWidth = list.Count * (buttonWidth + 8) - 8;
            int width = Math.Max(Math.Max(label.Right + margin, rowWidth + margin * 2), 240);
            int top = label.Bottom + margin;
            int x = width - margin - rowWidth;
            foreach (var b in list)
            {
                var button = new DarkButton { Text = b.Key, DialogResult = b.Value, Location = new Point(x, top), Size = new Size(buttonWidth, buttonHeight) };
                Controls.Add(button);
                if (AcceptButton == null)
                    AcceptButton = button;
                CancelButton = button;
                _lastResult = b.Value;
                x += buttonWidth + 8;
            }
            ClientSize = new Size(width, top + buttonHeight + margin);
        }
    }
}
