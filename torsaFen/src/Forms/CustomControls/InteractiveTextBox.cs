/*
 * A composite control that keeps its value as text in _value and shows it on the main button;
 * setting Value or ActionText calls UpdateText, so the button always shows the current value.
 * Clicking the main button copies _value into the text box; typed text reaches Value only through
 * Enter. Enter and the +/- steps parse with one shared TryParse and check the result against
 * allowedRange before storing it. Reset and Enter raise OnValueChanged, while steps raise only
 * their own increase or decrease event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// A value box for quick in-flight changes: [-] [main button | text input] [+] [reset].
    /// The main button shows ActionText and the value; clicking it raises OnMainButtonClicked and
    /// opens the text input. Enter accepts a typed value within the allowed ranges and raises
    /// OnValueChanged; Escape closes the input. + and - step Value by Increment first, then raise
    /// OnIncreaseClicked / OnDecreaseClicked. The reset button sets DefaultValue unless
    /// SuppressDefaultResetBehavior is set. Every event's sender is the box.
    /// </summary>
    public class InteractiveTextBox : UserControl
    {
        /// <summary>
        /// Bounds are inclusive, and a number passes if it falls inside any one range in the list.
        /// </summary>
        public class Range
        {
            public float minValue;
            public float maxValue;
        }

        public event EventHandler OnMainButtonClicked;
        public event EventHandler OnValueChanged;
        public event EventHandler OnIncreaseClicked;
        public event EventHandler OnDecreaseClicked;

        public Button BTN_ResetValue;
        private Button BTN_Main;
        private Button BTN_Decrease;
        private Button BTN_Increase;
        private TextBox TB_Input;

        public Image resetImageBlack;
        public Image resetImageWhite;

        /// <summary>
        /// An empty list means no limit. SetAllowedRange(null) puts back an empty list.
        /// </summary>
        private List<Range> allowedRange = new List<Range>();
        /// <summary>
        /// While the value does not parse as a real number, UpdateText shows only ActionText, with
        /// no colon and no value.
        /// </summary>
        private string _value = "NaN";
        private string _actionText = "";
        private bool _isInputActive;
        private bool _useResetFunction;

        public float Increment { get; set; } = 1f;
        public float DefaultValue { get; set; }
        public bool SuppressDefaultResetBehavior { get; set; }
        /// <summary> Stepping wraps the value into 0..360. </summary>
        public bool IsDegreesValue { get; set; }

        public InteractiveTextBox()
        {
            BTN_Decrease = NewButton("-");
            BTN_Increase = NewButton("+");
            BTN_ResetValue = NewButton("");
            BTN_ResetValue.Visible = false;
            BTN_Main = NewButton("");
            BTN_Main.TextAlign = ContentAlignment.MiddleLeft;
            TB_Input = new TextBox { Visible = false, BorderStyle = BorderStyle.FixedSingle };

            BTN_Decrease.Dock = DockStyle.Left;
            BTN_Increase.Dock = DockStyle.Right;
            BTN_ResetValue.Dock = DockStyle.Right;
            BTN_Main.Dock = DockStyle.Fill;
            TB_Input.Dock = DockStyle.Fill;
            // Fill controls go first so that the docked edges are laid out around them.
            Controls.AddRange(new Control[] { BTN_Main, TB_Input, BTN_Decrease, BTN_Increase, BTN_ResetValue });

            BTN_Main.Click += (sender, e) =>
            {
                OnMainButtonClicked?.Invoke(this, EventArgs.Empty);
                // The event is raised before the input opens, so a handler that changes Value has
                // its new value copied into the text box.
                IsInputActive = true;
            };
            BTN_Decrease.Click += (sender, e) => Step(-1);
            BTN_Increase.Click += (sender, e) => Step(1);
            BTN_ResetValue.Click += (sender, e) =>
            {
                // When suppressed, the click does nothing here: Value is kept and no event is
                // raised.
                if (SuppressDefaultResetBehavior) return;
                // Invariant culture writes 1.5 as "1.5", the same form that TryParse reads back.
                Value = DefaultValue.ToString(CultureInfo.InvariantCulture);
                TriggerValueChanged();
            };
            TB_Input.KeyDown += TB_Input_KeyDown;
            UpdateText();
        }

        private static Button NewButton(string text)
        {
            return new Button
            {
                Text = text,
                Width = 25,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(60, 63, 65),
                ForeColor = Color.FromArgb(220, 220, 220),
                ImageAlign = ContentAlignment.MiddleCenter
            };
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // Null is stored as "", which fails TryParse, so the button shows only ActionText.
                _value = value ?? "";
                UpdateText();
            }
        }

        public string ActionText
        {
            get { return _actionText; }
            set
            {
                _actionText = value ?? "";
                UpdateText();
            }
        }

        /// <summary> True while the text input is open. </summary>
        public bool IsInputActive
        {
            get { return _isInputActive; }
            set
            {
                _isInputActive = value;
                TB_Input.Visible = value;
                BTN_Main.Visible = !value;
                // Closing copies nothing back, so Escape drops the typed text; Enter stores Value
                // before closing.
                if (value)
                {
                    TB_Input.Text = _value;
                    TB_Input.SelectAll();
                    TB_Input.Focus();
                }
            }
        }

        public bool UseResetFunction
        {
            get { return _useResetFunction; }
            set
            {
                _useResetFunction = value;
                BTN_ResetValue.Visible = value;
            }
        }

        public void SetAllowedRange(List<Range> ranges)
        {
            // The given list is kept by reference, so later changes to that list change the limits
            // too.
            allowedRange = ranges ?? new List<Range>();
        }

        /// <summary> White icon on a dark theme, black icon on a light one. </summary>
        public void SwitchIcons(bool useWhiteIcon)
        {
            BTN_ResetValue.Image = useWhiteIcon ? resetImageWhite : resetImageBlack;
        }

        public void TriggerValueChanged()
        {
            OnValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void TB_Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                IsInputActive = false;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                float number;
                // On bad or out-of-range input the box stays open and turns pink; Value is
                // unchanged and no event is raised.
                if (!TryParse(TB_Input.Text, out number) || !IsAllowed(number))
                {
                    TB_Input.BackColor = Color.MistyRose;
                    return;
                }
                TB_Input.BackColor = SystemColors.Window;
                // The stored text is normalised, so " 12,5" becomes "12.5".
                Value = TB_Input.Text.Trim().Replace(',', '.');
                IsInputActive = false;
                TriggerValueChanged();
            }
        }

        // The base of a step is the typed text while the input is open, else Value; a value that
        // is not a number (e.g. "NaN") steps from 0.
        private void Step(int direction)
        {
            float current;
            if (!TryParse(IsInputActive ? TB_Input.Text : _value, out current) || float.IsNaN(current))
                current = 0;
            float next = current + direction * Increment;
            if (IsDegreesValue)
                next = ((next % 360) + 360) % 360;
            // The range is checked after wrapping. A step that would leave every range is dropped
            // with no event.
            if (!IsAllowed(next))
                return;

            Value = next.ToString(CultureInfo.InvariantCulture);
            // An open input gets the stepped text, so the next step continues from it instead of
            // from the old typed text.
            if (IsInputActive)
                TB_Input.Text = _value;

            // Stepping never raises OnValueChanged; listeners of a step must use these two events.
            if (direction > 0)
                OnIncreaseClicked?.Invoke(this, EventArgs.Empty);
            else
                OnDecreaseClicked?.Invoke(this, EventArgs.Empty);
        }

        private bool IsAllowed(float number)
        {
            if (allowedRange.Count == 0) return true;
            foreach (Range range in allowedRange)
                if (number >= range.minValue && number <= range.maxValue)
                    return true;
            return false;
        }

        private static bool TryParse(string text, out float number)
        {
            // Commas become dots, so "3,5" reads as 3.5 in any culture. NumberStyles.Float accepts
            // sign, decimal point and exponent, and the invariant culture also parses "NaN", so
            // callers check IsNaN themselves.
            return float.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private void UpdateText()
        {
            float number;
            bool hasNumber = TryParse(_value, out number) && !float.IsNaN(number);
            // Example: ActionText "Alt" and Value "120" show "Alt: 120", and with IsDegreesValue
            // set they show "Alt: 120°".
            BTN_Main.Text = hasNumber ? _actionText + ": " + _value + (IsDegreesValue ? "\u00b0" : "") : _actionText;
        }
    }
}
