using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torsaFen.Tests
{
    // test.runsettings points HOME at a scratch folder, so the user-data folder (~/torsaFen) is the tests' own.
    public static class TestEnvironment
    {
        // The program's network check asks this machine, not the hosts it names by default.
        static TestEnvironment() => Utilities.Settings.Instance["NetworkCheckHosts"] = "127.0.0.1";

        public static string UserData => Utilities.Settings.GetUserDataDirectory();

        // Builds the main window behind the licence check, as a try does, and shows it.
        // A fresh mission, connection list, GPS switch and link events as at a program start: the windows of earlier tests still listen to them.
        public static MainView OpenMainView(params string[] args)
        {
            var manager = typeof(MainView).GetField("mavManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            manager.GetType().GetMethod("RemoveAll").Invoke(manager, null);
            MAVConnection.isGpsOffForced = false;
            MAVConnection.GPSstatus = "GPS STATUS";
            MainView.Mission = new torsaFen.MissionStorage.Mission();
            foreach (var name in new[] { "Connected", "Disconnected", "ColorModeSwitched" })
                typeof(MainView).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // A window closed while connected never heard the disconnect and still takes the messages.
            typeof(Translate.MessageColorManager).GetField("OnMessageAdd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Each connect fills the messages box with all messages so far; a new process starts with none.
            var messages = (System.Collections.IList)typeof(Translate.MessageColorManager).GetField("messages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            lock (messages) messages.Clear();
            var view = new MainView(false, true, args);
            view.Show();
            Pump();
            return view;
        }

        // Closes the main window as the user does. DockAHRS.GPSstatus is one static label shared by every
        // instance; the program has one window in its life, the tests several, so it is taken out first.
        public static void Close(MainView view)
        {
            if (view.IsConnected)
            {
                FindItem(view, "BTN_Connect").PerformClick();   // Connect again disconnects; closing connected asks first
                WaitFor(() => !view.IsConnected);
            }
            torsaFen.Forms.Docking.DockAHRS.GPSstatus.Parent = null;
            view.Close();
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Pump(50);
            }
            return true;
        }

        // Finds a menu or tool-strip item of a window by its name, as the user finds it on screen.
        public static ToolStripItem FindItem(Control root, string name)
        {
            foreach (Control c in root.Controls)
            {
                if (c is ToolStrip strip)
                    foreach (ToolStripItem item in strip.Items)
                    {
                        var found = FindItem(item, name);
                        if (found != null) return found;
                    }
                var inner = FindItem(c, name);
                if (inner != null) return inner;
            }
            return null;
        }

        static ToolStripItem FindItem(ToolStripItem item, string name)
        {
            if (item.Name == name) return item;
            if (item is ToolStripDropDownItem dd)
                foreach (ToolStripItem child in dd.DropDownItems)
                {
                    var found = FindItem(child, name);
                    if (found != null) return found;
                }
            return null;
        }

        public static void Pump(int milliseconds = 200)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            do { Application.DoEvents(); System.Threading.Thread.Sleep(10); } while (DateTime.Now < end);
        }
    }
}
