/*
 * Logs telemetry on a background thread: one CSV row per second with a timestamp and the selected
 * properties of the current vehicle state. Columns are picked once by reflection, and the header
 * is written from the same list, so rows always line up with it. Start replaces any running
 * logger; Stop signals the loop and waits briefly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using torsaFen;
using torsaFen.GDMavlink;

namespace Utilities
{
    /// <summary> Writes the vehicle state of the active connection to a CSV file once a second while connected. </summary>
    public class TextLogger
    {
        private Thread thread;
        private volatile bool run;

        // The values the telemetry modules can show, plus the arming and VTOL states.
        private static readonly PropertyInfo[] columns = typeof(MAVCurrentState).GetProperties()
            .Where(p => p.IsDefined(typeof(DisplayTextAttribute), false)
                || p.Name == nameof(MAVCurrentState.IsVehicleArmed) || p.Name == nameof(MAVCurrentState.VehicleVTOL_Status))
            .ToArray();

        public void StartBackgroundLogger(string fileName)
        {
            // Stops any earlier thread first, so two loops never run at the same time.
            StopBackgroundLogger();
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // Overwrites an existing file.
            var writer = new StreamWriter(fileName, false);
            writer.WriteLine("Time," + string.Join(",", columns.Select(c => c.Name)));
            run = true;
            thread = new Thread(() => LogLoop(writer)) { IsBackground = true, Name = "TextLogger" };
            thread.Start();
        }

        public void StopBackgroundLogger()
        {
            run = false;
            // Waits at most 2 s. The loop checks run only after each one-second sleep.
            thread?.Join(2000);
            thread = null;
        }

        private void LogLoop(StreamWriter writer)
        {
            // The writer is closed when the loop ends.
            using (writer)
            {
                while (run)
                {
                    MAVConnection connection = MainView.MavConnection;
                    // While disconnected no row is written, but the loop keeps polling once a
                    // second.
                    if (connection != null && connection.IsConnected)
                    {
                        MAVCurrentState cs = connection.CurrentState;
                        writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "," +
                            string.Join(",", columns.Select(c => Format(c.GetValue(cs, null)))));
                        // Flushing every row keeps the file complete if the process stops.
                        writer.Flush();
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        private static string Format(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            // CSV quoting: a value containing a comma or a quote is wrapped in quotes, with inner
            // quotes doubled. Example: a"b becomes "a""b".
            return text.Contains(",") || text.Contains("\"") ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }
    }
}
