/*
 * Drives the main window end to end on the UI thread and checks the behaviour a user sees. It
 * covers the licence gate at start, dock layout and map view saved on close and restored at the
 * next start, the Ctrl+Alt follow shortcuts, the day/night colour switch, the interface language
 * and the unit conversions. Most tests open a MainView through TestEnvironment, act on it, close
 * it, and reopen it where persistence is checked. Settings.Instance and MainView's static docks
 * and flags are shared by all tests. Each test therefore resets what it changes, so that a later
 * test starts from the usual state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.MapProviders;
using torsaFen.GDCommon;
using torsaFen.GDCommon.Lic;
using torsaFen.Forms.Docking;
using Utilities;
using Xunit;

namespace torsaFen.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void TheStartKeepsTheWindowDisabledAndRefusesAKey()
        {
            // Pumping once before the window exists lets the licence form opened during Show be
            // the only LicenseForm that Single() finds below.
            TestEnvironment.Pump(0);
            // The view is built directly, not through OpenMainView, so that the licence check at
            // start runs and the window stays disabled until a key is accepted.
            var view = new MainView(false, false, new string[0]);
            try
            {
                view.Show();
                TestEnvironment.Pump();
                // The main window must stay disabled while the licence form is open, so nothing
                // can be used before activation.
                Assert.False(view.Enabled);
                var form = Application.OpenForms.OfType<LicenseForm>().Single();
                // The form has exactly one editable text box; the read-only boxes are skipped. The
                // key typed here is refused, so activation must fail.
                form.Controls.OfType<TextBox>().Single(t => !t.ReadOnly).Text = "AAAA-BBBB-CCCC-DDDD";
                form.Controls.OfType<Button>().Single(b => b.Text == "Activate").PerformClick();
                TestEnvironment.Pump();
                Assert.False(view.Enabled);
                // A fresh License reads the stored state, which proves the refused key was never
                // saved as valid.
                Assert.False(new License().IsValidLicense);
                Assert.Contains(form.Controls.OfType<Label>(), l => l.Text.Contains("refused"));
                form.Close();
            }
            finally { TestEnvironment.Close(view); }
        }

        [Fact]
        public void LayoutAndSettingsAreSavedOnCloseAndRestoredAtTheNextStart()
        {
            // Removing the layout file first makes the window start with its default layout, in
            // which both Messages and Telemetry are docked.
            File.Delete(Path.Combine(TestEnvironment.UserData, "dockpanel.config"));
            var view = TestEnvironment.OpenMainView();
            Assert.NotNull(MainView._dockMessages.DockPanel);
            Assert.NotNull(MainView._dockTelemetry.DockPanel);
            var viewMenu = (ToolStripDropDownItem)TestEnvironment.FindItem(view, "Menu_View");
            var messagesItem = viewMenu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == MainView._dockMessages.DockText);
            // Three clicks leave Messages hidden, the state that must survive the restart. The
            // middle click checks that the item toggles both ways.
            messagesItem.PerformClick();   // View ▸ Messages hides it, a second click shows it, a third hides it
            Assert.Null(MainView._dockMessages.DockPanel);
            messagesItem.PerformClick();
            Assert.NotNull(MainView._dockMessages.DockPanel);
            messagesItem.PerformClick();
            view.Size = new Size(1000, 700);
            MainView._dockMap.MainMap.Position = new PointLatLng(48.5, 35.25);
            MainView._dockMap.MainMap.Zoom = 12;
            MainView._dockMap.MainMap.MapProvider = OpenStreetMapProvider.Instance;
            // Closing writes both the dock layout file and the settings file with the map zoom,
            // which the next two asserts check.
            TestEnvironment.Close(view);
            Assert.True(File.Exists(Path.Combine(TestEnvironment.UserData, "dockpanel.config")));
            Assert.Contains("maplast_zoom", File.ReadAllText(Path.Combine(TestEnvironment.UserData, "torsafen_config.xml")));

            view = TestEnvironment.OpenMainView();
            try
            {
                // After the restart the hidden Messages dock stays hidden, while Telemetry, never
                // touched, is still docked.
                Assert.Null(MainView._dockMessages.DockPanel);
                Assert.NotNull(MainView._dockTelemetry.DockPanel);
                Assert.Equal(new Size(1000, 700), view.Size);
                // Position is compared to six decimal places, so a coordinate stored as text and
                // parsed back still matches.
                Assert.Equal(48.5, MainView._dockMap.MainMap.Position.Lat, 6);
                Assert.Equal(35.25, MainView._dockMap.MainMap.Position.Lng, 6);
                Assert.Equal(12, MainView._dockMap.MainMap.Zoom);
                Assert.Same(OpenStreetMapProvider.Instance, MainView._dockMap.MainMap.MapProvider);
            }
            finally
            {
                TestEnvironment.Close(view);
                // The layout file is deleted again so later tests get the default docks.
                File.Delete(Path.Combine(TestEnvironment.UserData, "dockpanel.config"));
            }

            // a window closed maximized was saved a little outside the screen, as Windows places it
            Settings.Instance["MainLocX"] = Settings.Instance["MainLocY"] = "-8";
            Settings.Instance["WindowState"] = "Maximized";
            Settings.Instance.Save();
            view = TestEnvironment.OpenMainView();
            // A saved location of -8,-8 must still be used as given (Manual), not replaced by a
            // default start position.
            Assert.Equal(FormStartPosition.Manual, view.StartPosition);
            TestEnvironment.Close(view);
            // WindowState is set back to Normal so the next tests do not open maximized.
            Settings.Instance["WindowState"] = "Normal";
            Settings.Instance.Save();
        }

        [Fact]
        public void TheFollowShortcutsSwitchTheFollowMode()
        {
            var view = TestEnvironment.OpenMainView();
            try
            {
                // Each pair is a letter that, held with Ctrl+Alt, must set the follow mode next to
                // it. The checks run in order C, D, U, so every step changes the mode from the one
                // before.
                foreach (var (key, mode) in new[] { (Keys.C, DockMap.Follow_UAV.UavInCenter), (Keys.D, DockMap.Follow_UAV.FollowUav), (Keys.U, DockMap.Follow_UAV.NotFollow) })
                {
                    var press = Message.Create(view.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);   // WM_KEYDOWN
                    // ProcessCmdKey is protected, so it is reached by reflection. The message
                    // carries the bare key, while keyData carries the key with its Ctrl and Alt
                    // modifiers, as the form would see a real press.
                    typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { press, key | Keys.Control | Keys.Alt });
                    Assert.Equal(mode, MainView._dockMap.FollowUAV);
                }
            }
            finally { TestEnvironment.Close(view); }
        }

        [Fact]
        public void DayNightSwitchesTheWindowAndLightIsRestored()
        {
            // The stored theme says Dark while the static day flag says day. The first assert
            // shows that the stored setting wins at start.
            Settings.Instance["ColorTheme"] = "Dark";
            Settings.Instance.Save();
            MainView.isDayMode = true;
            var view = TestEnvironment.OpenMainView();
            // The expected colours come from the same ColorTheme table the window uses, so the
            // test does not rely on literal colours.
            var night = ColorTheme.Colors[ColorTheme.ColorScheme.Night].BackColor;
            var day = ColorTheme.Colors[ColorTheme.ColorScheme.Day].BackColor;
            Assert.Equal(night, MainView._dockTelemetry.Controls[0].BackColor);
            TestEnvironment.FindItem(view, "BTN_DayNight").PerformClick();
            Assert.Equal(day, MainView._dockTelemetry.Controls[0].BackColor);
            TestEnvironment.Close(view);
            // Closing stores the theme now shown: Light after one toggle from Dark.
            Assert.Equal("Light", Settings.Instance["ColorTheme"]);

            // The static flag stays set after the first window closes, so it is reset to match a
            // new start.
            MainView.isDayMode = true;   // a new process starts with it
            view = TestEnvironment.OpenMainView();
            Assert.Equal(day, MainView._dockTelemetry.Controls[0].BackColor);
            TestEnvironment.FindItem(view, "BTN_DayNight").PerformClick();
            Assert.Equal(night, MainView._dockTelemetry.Controls[0].BackColor);
            TestEnvironment.Close(view);
            Assert.Equal("Dark", Settings.Instance["ColorTheme"]);
        }

        [Fact]
        public void TheLanguageChosenShowsAfterARestart()
        {
            // The UI culture of the thread is kept and restored in finally, because starting in
            // Ukrainian changes it for every later test on this thread.
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Settings.Instance["Language"] = "Uk";
                Settings.Instance.Save();
                var view = TestEnvironment.OpenMainView();
                // The Settings menu caption in Ukrainian is kept, so after the restart it can be
                // shown to have changed.
                string ukrainian = TestEnvironment.FindItem(view, "Menu_Settings").Text;
                Assert.Equal("✅ Uk-UA", TestEnvironment.FindItem(view, "ukrainianToolStripMenuItem").Text);
                // The setting is changed but not saved here. It reaches the file only if closing
                // the window saves settings, which this step relies on.
                Settings.Instance["Language"] = "EN";   // what En-US does, then a restart
                TestEnvironment.Close(view);

                // The culture is reset before the second start, so the English caption must come
                // from the EN setting read at start.
                Thread.CurrentThread.CurrentUICulture = culture;
                view = TestEnvironment.OpenMainView();
                Assert.Equal("Settings", TestEnvironment.FindItem(view, "Menu_Settings").Text);
                Assert.NotEqual(ukrainian, TestEnvironment.FindItem(view, "Menu_Settings").Text);
                TestEnvironment.Close(view);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void UnitsConvertBothWays()
        {
            var units = new UnitsConverter();
            units.Initialize(UNITS_TYPE.IMPERIAL);
            // 100 m is 328.084 ft, and 10 m/s is 22.369 mph. Three decimals are enough to catch a
            // wrong factor.
            Assert.Equal(328.084, units.AltitudeToDisplayUnits(100), 3);
            // Converting to display units and back must return the starting value to six decimals,
            // so the two directions use matching factors.
            Assert.Equal(100, units.AltitudeToApUnits(units.AltitudeToDisplayUnits(100)), 6);
            Assert.Equal(22.369, units.SpeedToDisplayUnits(10), 3);
            Assert.Equal("ft", units.GetAltitudeUnits);
            units.Initialize(UNITS_TYPE.METRIC);
            // In metric mode altitude passes through unchanged.
            Assert.Equal(100, units.AltitudeToDisplayUnits(100), 6);
            Assert.Equal("m", units.GetAltitudeUnits);
            // Every MeasurementType must have a converter entry, so a type added to the enum
            // without one fails this test. The type name is shown as the failure message.
            foreach (MeasurementType type in System.Enum.GetValues(typeof(MeasurementType)))
                Assert.True(UnitsConverter.MeasurementTypeConvert.ContainsKey(type), type.ToString());
        }
    }
}
