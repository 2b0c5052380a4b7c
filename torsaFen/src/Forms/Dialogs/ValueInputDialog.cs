/*
 * Shows a modal prompt with one text box. It optionally rejects anything that is not a number
 * within inclusive float bounds, reporting the rule in red, and publishes the trimmed text only on
 * OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DarkUI.Controls;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Asks the user for one value. The dialog is shown modally by the constructor, so callers
    /// read Result and Value right after creating it.
    /// </summary>
    public class ValueInputDialog : Form
    {
        /// <summary>
        /// float.MinValue and float.MaxValue mean no bound; they also leave that side out of the
        /// error message.
        /// </summary>
        private readonly float _min, _max;
        private readonly bool _numeric, _allowDecimals;
        private DarkLabel LBL_Prompt;
        private DarkLabel LBL_Error;
        private TextBox TXT_Value;
        private DarkButton BTN_Ok;
        private DarkButton BTN_Cancel;

        public DialogResult Result { get; private set; } = DialogResult.Cancel;
        /// <summary>
        /// Holds the default until OK replaces it with the trimmed text; Cancel leaves the default.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Free text: with numeric false any input is accepted, including an empty string.
        /// </summary>
        public ValueInputDialog(string prompt, string defaultValue)
            : this(prompt, defaultValue, float.MinValue, float.MaxValue, false, false, "OK", "Cancel")
        {
        }

        // numeric: only a number within [min, max] is accepted; allowDecimals: a fraction is allowed,
        // otherwise only an integer.
        public ValueInputDialog(string prompt, string defaultValue, float min, float max, bool numeric, bool allowDecimals, string okText, string cancelText)
        {
            _min = min;
            _max = max;
            _numeric = numeric;
            _allowDecimals = allowDecimals;
            Value = defaultValue;
            // The fields are set before ShowDialog because the OK handler reads them while the
            // dialog is open.
            InitializeComponent(prompt, defaultValue, okText, cancelText);
            ShowDialog();
        }

        private void InitializeComponent(string prompt, string defaultValue, string okText, string cancelText)
        {
            var colors = FixedDialog.Setup(this, prompt, new Size(360, 125));

            LBL_Prompt = new DarkLabel { Text = prompt, Location = new Point(10, 8), Size = new Size(340, 20) };
            TXT_Value = new TextBox { Text = defaultValue, Location = new Point(10, 32), Size = new Size(340, 20), BackColor = colors.BackColor, ForeColor = colors.ForeColor };
            LBL_Error = new DarkLabel { Location = new Point(10, 58), Size = new Size(340, 20), ForeColor = Color.Red };
            BTN_Ok = new DarkButton { Text = okText, Location = new Point(190, 88), Size = new Size(75, 26) };
            BTN_Cancel = new DarkButton { Text = cancelText, Location = new Point(275, 88), Size = new Size(75, 26) };
            BTN_Ok.Click += BTN_Ok_Click;
            BTN_Cancel.Click += (s, e) => { Result = DialogResult.Cancel; Close(); };
            Controls.AddRange(new Control[] { LBL_Prompt, TXT_Value, LBL_Error, BTN_Ok, BTN_Cancel });
            AcceptButton = BTN_Ok;
            CancelButton = BTN_Cancel;
        }

        private void BTN_Ok_Click(object sender, EventArgs e)
        {
            string text = TXT_Value.Text.Trim();
            if (_numeric && !IsAccepted(text))
            {
                // For example, whole numbers with min 1 and max 10 give "Enter a whole number from
                // 1 up to 10."
                LBL_Error.Text = (_allowDecimals ? "Enter a number" : "Enter a whole number")
                    + (_min > float.MinValue ? " from " + _min : "")
                    + (_max < float.MaxValue ? " up to " + _max : "") + ".";
                TXT_Value.Focus();
                return;
            }
            Value = text;
            Result = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Parses as a double with a comma allowed as the decimal point, or as an int when decimals
        /// are not allowed, so "3.5" and "3,5" both fail there. The result is then compared with
        /// the inclusive bounds.
        /// </summary>
        private bool IsAccepted(string text)
        {
            double number;
            if (_allowDecimals)
            {
                // Callers accept a comma as the decimal separator.
                if (!double.TryParse(text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return false;
            }
            else
            {
                int whole;
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                    return false;
                number = whole;
            }
            // Both ends are inclusive: with min 0 and max 100, both 0 and 100 pass.
            return number >= _min && number <= _max;
        }
    }
}
