using System;
using System.Diagnostics;

namespace Utilities
{
    /// <summary> Finds the serial port a vehicle talks on: the first port whose data carries a MAVLink heartbeat. </summary>
    public static class SerialScan
    {
        /// <summary> Port found by the last Scan, "" when none. </summary>
        public static string portName = "";
        public static int portBaudrate = 57600;

        private const int ListenMilliseconds = 2500;

        /// <summary> Tries every port at 57600 and 115200 baud; with allBaudrates also at the other common rates. </summary>
        public static void Scan(bool allBaudrates)
        {
            portName = "";
            int[] rates = allBaudrates ? new[] { 57600, 115200, 921600, 38400, 19200, 9600 } : new[] { 57600, 115200 };
            foreach (string port in Helpers.GetPortNames())
            {
                foreach (int rate in rates)
                {
                    if (HasHeartbeat(port, rate))
                    {
                        portName = port;
                        portBaudrate = rate;
                        return;
                    }
                }
            }
        }

        private static bool HasHeartbeat(string port, int rate)
        {
            var serial = new torsaFen.Communication.CommSerial() { PortName = port, BaudRate = rate };
            try
            {
                serial.Open();
                byte[] data = new byte[4096];
                int count = 0;
                var clock = Stopwatch.StartNew();
                while (clock.ElapsedMilliseconds < ListenMilliseconds && count < data.Length)
                {
                    if (serial.BytesToRead > 0)
                        count += serial.Read(data, count, Math.Min(serial.BytesToRead, data.Length - count));
                    else
                        System.Threading.Thread.Sleep(20);
                    if (ContainsHeartbeat(data, count))
                        return true;
                }
            }
            catch (Exception) { } // port busy, missing or not readable
            finally { serial.Close(); }
            return false;
        }

        /// <summary> Looks for a MAVLink 1 or 2 frame header of a HEARTBEAT (message 0, 9-byte payload). </summary>
        private static bool ContainsHeartbeat(byte[] data, int count)
        {
            for (int i = 0; i + 10 < count; i++)
            {
                if (data[i] == MAVLink.MAVLINK_STX_MAVLINK1 && data[i + 1] == 9 && data[i + 5] == 0)
                    return true;
                if (data[i] == MAVLink.MAVLINK_STX && data[i + 1] == 9 && data[i + 7] == 0 && data[i + 8] == 0 && data[i + 9] == 0)
                    return true;
            }
            return false;
        }
    }
}
