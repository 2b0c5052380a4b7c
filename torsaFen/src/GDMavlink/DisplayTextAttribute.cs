using System;
using Utilities;

namespace torsaFen.GDMavlink
{
    /// <summary>
    /// Marks a MAVCurrentState property the telemetry chooser offers: its caption, the kind of unit,
    /// the value range outside of which it is highlighted (NaN = no limit) and the decimals shown.
    /// Must be the first attribute of the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayTextAttribute : Attribute
    {
        public string Text { get; }
        public MeasurementType MeasurementType { get; set; } = MeasurementType.Default;
        public float TresholdMin { get; set; } = float.NaN;
        public float TresholdMax { get; set; } = float.NaN;
        public int Decimals { get; set; } = 2;

        public DisplayTextAttribute(string text)
        {
            Text = text;
        }
    }
}
