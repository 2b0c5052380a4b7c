/*
 * Converts telemetry values between metric and imperial for display, and display input back to
 * metric. A static table maps each measurement type to two labels and two-entry conversion arrays.
 * The selected index, 0 for metric and 1 for imperial, picks the entry. Index 0 is always the
 * identity, so metric values pass through unchanged.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Converts values between the autopilot's units (m, m/s, °C) and the selected display units.
    /// </summary>
    public class UnitsConverter
    {
        /// <summary>
        /// Example: 100 m shows as 328.084 ft.
        /// </summary>
        private const double FeetPerMeter = 3.28084;
        /// <summary>
        /// Example: 10 m/s shows as about 22.37 mph.
        /// </summary>
        private const double MphPerMeterPerSecond = 2.236936;

        /// <summary>
        /// Per measurement type, indexed by UNITS_TYPE: Item1 the unit labels, Item2 the conversions
        /// from autopilot to display units, Item3 the conversions back.
        /// </summary>
        public static readonly Dictionary<MeasurementType, Tuple<string[], Func<double, double>[], Func<double, double>[]>> MeasurementTypeConvert =
            new Dictionary<MeasurementType, Tuple<string[], Func<double, double>[], Func<double, double>[]>>
            {
                { MeasurementType.Default, Units("", "", v => v, v => v) },
                { MeasurementType.Altitude, Units("m", "ft", v => v * FeetPerMeter, v => v / FeetPerMeter) },
                { MeasurementType.Distance, Units("m", "ft", v => v * FeetPerMeter, v => v / FeetPerMeter) },
                { MeasurementType.Speed, Units("m/s", "mph", v => v * MphPerMeterPerSecond, v => v / MphPerMeterPerSecond) },
                { MeasurementType.Temperature, Units("°C", "°F", v => v * 9.0 / 5.0 + 32.0, v => (v - 32.0) * 5.0 / 9.0) },
            };

        private static Tuple<string[], Func<double, double>[], Func<double, double>[]> Units(string metric, string imperial,
            Func<double, double> toImperial, Func<double, double> fromImperial)
        {
            Func<double, double> same = v => v;
            // Every array has two entries, so only index 0 or 1 can be looked up.
            return Tuple.Create(new[] { metric, imperial }, new[] { same, toImperial }, new[] { same, fromImperial });
        }

        /// <summary> Index of the selected unit system (UNITS_TYPE value); metric until Initialize. </summary>
        public int unitsTypeIndex { get; private set; }

        public UNITS_TYPE GetUnitsType
        {
            get { return (UNITS_TYPE)unitsTypeIndex; }
        }

        public void Initialize(UNITS_TYPE unitsType)
        {
            // The enum's numeric value is used directly as the array index.
            unitsTypeIndex = (int)unitsType;
        }

        private string Label(MeasurementType type)
        {
            // Default has empty labels and identity conversions in both systems.
            return MeasurementTypeConvert[type].Item1[unitsTypeIndex];
        }

        private double ToDisplay(MeasurementType type, double value)
        {
            // Example for temperature in imperial: 20 °C gives 20 * 9 / 5 + 32 = 68 °F.
            return MeasurementTypeConvert[type].Item2[unitsTypeIndex](value);
        }

        private double ToAp(MeasurementType type, double value)
        {
            // Inverse of ToDisplay for the same index, e.g. 328.084 ft gives back 100 m.
            return MeasurementTypeConvert[type].Item3[unitsTypeIndex](value);
        }

        public string GetAltitudeUnits { get { return Label(MeasurementType.Altitude); } }
        public string GetDistanceUnits { get { return Label(MeasurementType.Distance); } }
        public string GetSpeedUnits { get { return Label(MeasurementType.Speed); } }
        public string GetTemperatureUnits { get { return Label(MeasurementType.Temperature); } }

        public double AltitudeToDisplayUnits(double value) { return ToDisplay(MeasurementType.Altitude, value); }
        public double DistanceToDisplayUnits(double value) { return ToDisplay(MeasurementType.Distance, value); }
        public double SpeedToDisplayUnits(double value) { return ToDisplay(MeasurementType.Speed, value); }
        public double TemperatureToDisplayUnits(double value) { return ToDisplay(MeasurementType.Temperature, value); }

        public double AltitudeToApUnits(double value) { return ToAp(MeasurementType.Altitude, value); }
        public double DistanceToApUnits(double value) { return ToAp(MeasurementType.Distance, value); }
        public double SpeedToApUnits(double value) { return ToAp(MeasurementType.Speed, value); }
    }
}
