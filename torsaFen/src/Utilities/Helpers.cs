using System.IO.Ports;

namespace Utilities
{
    public static class Helpers
    {
        /// <summary> Serial ports present on this computer. </summary>
        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary> Bit number bit (0 = lowest) of value, as 0 or 1. </summary>
        public static int GetBitDigit(ushort value, int bit)
        {
            return (value >> bit) & 1;
        }
    }
}
