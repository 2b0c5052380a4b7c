namespace Utilities
{
    /// <summary> Kind of quantity a telemetry value holds, which picks its units. </summary>
    public enum MeasurementType
    {
        Default,
        Altitude,
        Distance,
        Speed,
        Temperature
    }
}
