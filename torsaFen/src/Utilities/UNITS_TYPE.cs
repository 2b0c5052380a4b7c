namespace Utilities
{
    /// <summary> Unit system of the displayed values; the value is the index into the unit labels. </summary>
    public enum UNITS_TYPE
    {
        METRIC = 0,
        IMPERIAL = 1
    }
}
