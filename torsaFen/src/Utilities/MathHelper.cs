namespace Utilities
{
    public static class MathHelper
    {
        /// <summary> Maps x linearly from [inMin, inMax] onto [outMin, outMax]. </summary>
        public static double map(double x, double inMin, double inMax, double outMin, double outMax)
        {
            return (x - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }
    }
}
