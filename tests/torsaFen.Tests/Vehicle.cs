using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using torsaFen.GDCommon;

namespace torsaFen.Tests
{
    // VehicleSim (the vehicle stand-in) started on a free UDP port of this machine for one test.
    public sealed class Vehicle : IDisposable
    {
        public readonly int Port = FreeUdpPort();
        public readonly string Key;
        private readonly Process process;

        public Vehicle(string key = null, string home = null)
        {
            Key = key;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VehicleSim.exe");
            string args = "\"" + exe + "\" --udp " + Port + (key != null ? " --key " + key : "") + (home != null ? " --home " + home : "");
            process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
        }

        static int FreeUdpPort()
        {
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        // Pauses and resumes the vehicle as a user does with SIGSTOP/SIGCONT.
        public void Pause() => Signal("STOP");
        public void Resume() => Signal("CONT");
        private void Signal(string name) => Process.Start("kill", "-" + name + " " + process.Id).WaitForExit();

        // Saves a .uav for this vehicle, as "Add new..." does, picks it in the connection list and clicks Connect.
        public void Connect(MainView view, string name = "sim")
        {
            var config = new ConnectionConfig { Name = name, Address = "127.0.0.1", Port = Port.ToString(), ListeningPort = "", Key = Key ?? "", SystemID = "1" };
            ConnectionConfigs.GetInstance().WritetoFile(name + ".uav", config);
            ConnectionConfigs.GetInstance().Configs.Add(config);
            TestEnvironment.FindItem(view, "CMB_ConnectionDropDown").Text = name;
            TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
            TestEnvironment.WaitFor(() => view.IsConnected, 20000);
        }

        public void Dispose()
        {
            try { Resume(); process.Kill(); } catch { }
        }
    }
}
