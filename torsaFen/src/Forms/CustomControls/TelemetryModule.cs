/*
 * Builds a caption-over-value cell whose caption, warning limits, decimals and unit type come from
 * the DisplayTextAttribute on the named MAVCurrentState property. Setting Number recolours the
 * value against the limits. It re-fits the value font only when the text length changes, and
 * resizing re-fits it too. Font family, sizes and colors are read from TelemetryModuleConfig at
 * each use, so changes there show on the next update.
 */
using Localization;
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using torsaFen.GDMavlink;
using Utilities;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// One cell of the telemetry grid: a caption and a value. Tag holds the name of the
    /// MAVCurrentState property shown; DockTelemetry reads it through ValueGetter and writes the
    /// formatted text to Number. The value turns to the warning colors below TresholdMin or above
    /// TresholdMax (NaN = no limit).
    /// </summary>
    public class TelemetryModule : UserControl
    {
        public Label Caption { get; }
        public Label Value { get; }

        public float TresholdMin { get; set; } = float.NaN;
        public float TresholdMax { get; set; } = float.NaN;
        public float Decimals { get; set; } = 2f;
        public MeasurementType MeasurementType { get; set; } = MeasurementType.Default;

        public Func<object, object> ValueGetter { get; set; }
        public PropertyInfo BoundProperty { get; set; }
        public TypeCode BoundTypeCode { get; set; }

        public string Description
        {
            get { return Caption.Text; }
            set { Caption.Text = value; }
        }

        public string Number
        {
            get { return Value.Text; }
            set
            {
                // The length is compared before assigning because re-fitting measures the text at
                // several font sizes. A change such as 12.34 to 56.78 keeps the same length and
                // therefore keeps the current font. A null value counts as length 0.
                bool lengthChanged = Value.Text.Length != (value ?? "").Length;
                Value.Text = value;
                Value.ForeColor = GetValueColor(value);
                if (lengthChanged)
                    GetFontSize();
            }
        }

        /// <param name="propertyName">MAVCurrentState property to show, or "" for none.</param>
        public TelemetryModule(string propertyName)
        {
            Caption = new Label
            {
                Dock = DockStyle.Top,
                TextAlign = ContentAlignment.MiddleCenter,
                AutoSize = false,
                AutoEllipsis = true
            };
            Value = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                AutoSize = false,
                Text = "0.00"
            };
            // Value is added before Caption. WinForms docks the control added last first, so
            // Caption takes the top strip and Value fills the rest.
            Controls.Add(Value);
            Controls.Add(Caption);

            Caption.Font = new Font(TelemetryModuleConfig.Get("Font", "Family", "Calibri"), TelemetryModuleConfig.Get("Font", "CaptionSize", 8.25f));
            // The caption strip is the font's line height plus 4 pixels.
            Caption.Height = Caption.Font.Height + 4;
            Caption.ForeColor = TelemetryModuleConfig.GetColor("Caption", Color.FromArgb(180, 180, 180));

            // An empty name leaves the cell unbound, with an empty caption and the text 0.00.
            if (!string.IsNullOrEmpty(propertyName))
                Bind(propertyName);
        }

        /// <summary>Takes caption, limits, decimals and unit type from the property's DisplayTextAttribute.</summary>
        private void Bind(string propertyName)
        {
            // Tag and caption get the raw name first. A name that is not a MAVCurrentState
            // property, or a property without the attribute, still shows the name and keeps NaN
            // limits and 2 decimals.
            Tag = propertyName;
            Description = propertyName;

            PropertyInfo info = typeof(MAVCurrentState).GetProperty(propertyName);
            if (info == null)
                return;
            object[] attributes = info.GetCustomAttributes(typeof(DisplayTextAttribute), false);
            if (attributes.Length == 0)
                return;

            DisplayTextAttribute display = (DisplayTextAttribute)attributes[0];
            TresholdMin = display.TresholdMin;
            TresholdMax = display.TresholdMax;
            Decimals = display.Decimals;
            MeasurementType = display.MeasurementType;

            string text = display.Text;
            // The unit is chosen by measurement type and the current unit system index. The whole
            // text, unit included, becomes the translation key, e.g. Altitude (m).
            string unit = UnitsConverter.MeasurementTypeConvert[MeasurementType].Item1[MainView.unitsTypeIndex];
            if (!string.IsNullOrEmpty(unit))
                text += " (" + unit + ")";
            Description = new LanguageProvider(typeof(TelemetryModule)).GetResourceValue(text);
        }

        private Color GetValueColor(string number)
        {
            Color normal = TelemetryModuleConfig.GetColor("Value", Color.FromArgb(220, 220, 220));
            if (string.IsNullOrEmpty(number))
                return normal;

            // Number is "<value> <unit>"; only the leading value is compared.
            float value;
            // Only the text before the first space is parsed, using invariant culture. With
            // TresholdMax 100, "105.2 m" gives the AboveMax color. Text that does not parse, such
            // as "12,5", keeps the normal color.
            if (!float.TryParse(number.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return normal;
            // The lower limit is tested first, and a NaN limit skips its test.
            if (!float.IsNaN(TresholdMin) && value < TresholdMin)
                return TelemetryModuleConfig.GetColor("BelowMin", Color.Red);
            if (!float.IsNaN(TresholdMax) && value > TresholdMax)
                return TelemetryModuleConfig.GetColor("AboveMax", Color.Orange);
            return normal;
        }

        /// <summary>Sets the value font to the largest size (within the configured range) at which
        /// the current text fits the value area, and returns that size.</summary>
        public float GetFontSize()
        {
            string family = TelemetryModuleConfig.Get("Font", "Family", "Calibri");
            float max = TelemetryModuleConfig.Get("Font", "ValueMaxSize", 20f);
            float min = TelemetryModuleConfig.Get("Font", "ValueMinSize", 7f);

            Size area = Value.ClientSize;
            // Empty text is measured as 0.00, so an empty cell gets the size a fresh cell has.
            string text = string.IsNullOrEmpty(Value.Text) ? "0.00" : Value.Text;
            float size = max;
            // Before the label has an area, e.g. during construction, the search is skipped and
            // max is used.
            if (area.Width > 0 && area.Height > 0)
            {
                // Steps down 1 point at a time from max until the bold text fits both width and
                // height. With max 20 and min 7, at most 13 probe fonts are built. If nothing
                // fits, the loop stops at min.
                while (size > min)
                {
                    using (Font probe = new Font(family, size, FontStyle.Bold))
                    {
                        Size needed = TextRenderer.MeasureText(text, probe);
                        if (needed.Width <= area.Width && needed.Height <= area.Height)
                            break;
                    }
                    size -= 1f;
                }
            }
            // Raises a result that stepped past a non-whole min: max 20 with min 7.5 leaves the
            // loop at 7.5, but max 20 with min 7.3 ends at 7 and is raised to 7.3.
            size = Math.Max(size, min);

            // A new Font is assigned only when the size or boldness differs, so an unchanged fit
            // leaves the label's font as it is.
            if (Value.Font.Size != size || !Value.Font.Bold)
                Value.Font = new Font(family, size, FontStyle.Bold);
            return size;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            GetFontSize();
        }
    }
}
