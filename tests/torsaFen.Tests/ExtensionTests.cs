/*
 * Drives the extension system end to end against a real MainView. The Trim package is installed
 * into the user plug-in folder in one of two ways: by unzipping it directly, or through its module
 * card, which stages it in the pending folder until a restart unpacks it. Uninstall works the
 * other way round: it writes the product name to to_be_deleted.txt, and the next start consumes
 * that list. Every test begins and ends with Clean, so folders and lists never carry over from one
 * test to the next. The card tests read which buttons are visible to tell whether the card offers
 * install, update or uninstall. The last tests call PluginLoader directly to fix how it treats
 * listed names, bad archives and DLLs that are not assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GDPlugin;
using torsaFen.ModuleManager;
using Utilities;
using Xunit;
using static torsaFen.Tests.TestEnvironment;

namespace torsaFen.Tests
{
    // Extensions: the Trim plug-in installed and removed through Tools ▸ Manage extensions, the Trim page on
    // the vehicle, then the rules of the plug-in loader and of the module cards.
    public class ExtensionTests
    {
        /// <summary>
        /// The user plug-in folder that holds the installed plug-in DLLs; InstallTrim unpacks into
        /// it and Clean deletes it whole.
        /// </summary>
        static string Plugins => Settings.GetUserPluginsDirectory();
        /// <summary>
        /// Staging folder for packages installed through a card; the restart unpacks them into
        /// Plugins, and a package that cannot be unpacked stays here, as the last test shows.
        /// </summary>
        static string Pending => PluginLoader.PendingDirectory;
        /// <summary>
        /// Product names, one per line, whose DLLs the next start removes from Plugins; the loader
        /// deletes this file once it has acted on it.
        /// </summary>
        static string DeleteList => Path.Combine(UserData, "to_be_deleted.txt");
        // The package the build put into the module repository beside torsaFen.exe.
        static string TrimPackage => Path.Combine(Settings.GetRunningDirectory(), "modules", "TrimPlugin.zip");

        /// <summary>
        /// Walks the control tree depth first, the root included, so lookups find controls nested
        /// in panels at any depth.
        /// </summary>
        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
        /// <summary>
        /// First throws when no control has the name, so a renamed control stops the test at the
        /// lookup rather than at a later assertion.
        /// </summary>
        static T Named<T>(Control root, string name) where T : Control => All(root).OfType<T>().First(c => c.Name == name);
        /// <summary>
        /// Single throws when the manager shows no Trim card or shows two, so a duplicated card
        /// also fails the test.
        /// </summary>
        static ModuleControlUI TrimCard(MainView view) => All(view).OfType<ModuleControlUI>().Single(c => c.ProductName == "TrimPlugin");

        // The start after RestartApp: Program passes "--module_manager" on, so the manager reopens.
        static MainView Restart(MainView view)
        {
            // The old window is closed before the new one is built, as the program's own restart
            // would; Pump then lets the new window finish loading before the test reads its menus
            // and cards.
            TestEnvironment.Close(view);
            var restarted = new MainView(true, true, new[] { "--module_manager" });
            restarted.Show();
            Pump();
            return restarted;
        }

        // MainView.Connected/Disconnected are static (one window in the program's life): closed windows' handlers go.
        static void DropLinkHandlers()
        {
            // Setting the private static events to null through reflection removes every
            // subscriber, including those of windows already closed, which would otherwise still
            // run on the next connect.
            foreach (string name in new[] { "Connected", "Disconnected" })
                typeof(MainView).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>
        /// Leaves Trim as a finished restart would, unpacked straight into Plugins; CreateDirectory
        /// returns the folder whether or not it already existed.
        /// </summary>
        static void InstallTrim() => ZipFile.ExtractToDirectory(TrimPackage, Directory.CreateDirectory(Plugins).FullName);

        /// <summary>
        /// Deletes both folders recursively, so every plug-in goes, not only Trim; File.Delete does
        /// nothing when the list is absent, so Clean can run both before and after a test.
        /// </summary>
        static void Clean()
        {
            foreach (string dir in new[] { Plugins, Pending })
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            File.Delete(DeleteList);
        }

        [Fact]
        public void InstallThenReloadPutsTrimUnderToolsAndTheCardShowsItInstalled()
        {
            Clean();
            var view = OpenMainView();
            try
            {
                // Opening the manager builds the cards; Pump lets that finish before the Trim card
                // is looked up.
                FindItem(view, "manageModulesToolStripMenuItem").PerformClick();
                Pump();
                var card = TrimCard(view);
                // Before installation the card offers Install and knows no installed version.
                Assert.True(card.BTN_Install.Visible);
                Assert.Null(card.InstalledVersion);
                // Install only copies the zip into Pending and marks the card as waiting for a
                // reload; nothing is loaded into the running window.
                card.BTN_Install.PerformClick();
                Assert.True(File.Exists(Path.Combine(Pending, "TrimPlugin.zip")));
                Assert.Contains("Reload required", Named<Label>(card, "LBL_Title").Text);

                // A first start: no dock layout saved yet.
                File.Delete(Path.Combine(UserData, "dockpanel.config"));
                view = Restart(view);
                // The plug-in's item must sit under Tools after the restart; with ?. a missing
                // item makes the comparison fail against null instead of throwing.
                Assert.Equal("Menu_Tools", FindItem(view, "trim")?.OwnerItem.Name);
                card = TrimCard(view);
                // The installed version now comes from the unpacked plug-in, and because the
                // offered version equals it, only Uninstall is shown.
                Assert.Equal("1.0.0.0", card.InstalledVersion);
                Assert.True(card.BTN_Uninstall.Visible);
                Assert.False(card.BTN_Install.Visible || card.BTN_Update.Visible);
            }
            finally { TestEnvironment.Close(view); Clean(); }
        }

        [Fact]
        public void TrimPageShowsTheVehiclesTrimAndStepsItBy001()
        {
            Clean();
            InstallTrim();
            // Handlers left by another test's window would fire on this connect, so they are
            // dropped before the window opens.
            DropLinkHandlers();
            using (var v = new Vehicle())
            {
                var view = OpenMainView();
                var boxes = new List<string>();
                // A WinForms timer still ticks while a modal box runs its own message loop, so it
                // can record each visible box's text and press that box's first button to dismiss
                // it.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.OfType<DarkUI.Forms.DarkMessageBox>().FirstOrDefault(f => f.Visible);
                    if (box == null) return;
                    boxes.Add(box.Text);
                    All(box).OfType<Button>().First().PerformClick();
                };
                timer.Start();
                try
                {
                    // Connecting first lets the test set the trim to 0.05 on the vehicle; the
                    // connect button then disconnects, so the page is opened without a link.
                    v.Connect(view);
                    Assert.True(MainView.MavConnection.SetParam("PWM_AUX_TRIM1", 0.05));
                    FindItem(view, "BTN_Connect").PerformClick();
                    Assert.True(WaitFor(() => !view.IsConnected));
                    // the page opened before the link shows the vehicle's trim once it connects
                    FindItem(view, "trim").PerformClick();
                    Assert.True(WaitFor(() => boxes.Contains("Please connect first.")));
                    v.Connect(view);
                    var label = Named<Label>(view, "LB_AileronLeftValue");
                    // The label text is passed as the failure message, so a wrong value shows in
                    // the test output.
                    Assert.True(WaitFor(() => label.Text == "0.05"), label.Text);
                    // Down adds 0.01 on the left aileron; the buttons come on once the vehicle is seen level.
                    var down = Named<Button>(view, "BTN_AileronLeftDown");
                    Assert.True(WaitFor(() => down.Enabled));
                    // armed, the step is refused and the trim stays where the vehicle has it
                    MainView.MavConnection.GetInterface().DoCommand(400, 1, 0, 0, 0, 0, 0, 0);
                    Assert.True(WaitFor(() => MainView.MavConnection.CurrentState.IsVehicleArmed));
                    down.PerformClick();
                    Assert.True(WaitFor(() => boxes.Contains("Please land and disarm.")));
                    MainView.MavConnection.GetInterface().DoCommand(400, 0, 0, 0, 0, 0, 0, 0);
                    // Waiting for Enabled as well as for the disarm means the page has reacted to
                    // the new state before the second click.
                    Assert.True(WaitFor(() => !MainView.MavConnection.CurrentState.IsVehicleArmed && down.Enabled));
                    down.PerformClick();
                    // 0.05 plus the 0.01 step gives 0.06, both on the label and in the vehicle's
                    // parameter, which is compared to three decimal places.
                    Assert.True(WaitFor(() => label.Text == "0.06" && down.Enabled), label.Text);
                    Assert.Equal(0.06, MainView.MavConnection.GetParam("PWM_AUX_TRIM1").GetValue(), 3);
                }
                finally
                {
                    timer.Dispose();
                    // Disconnecting before closing keeps the window from asking about a live link;
                    // dropping the handlers again keeps this window's handlers out of the next
                    // test.
                    FindItem(view, "BTN_Connect").PerformClick();
                    WaitFor(() => !view.IsConnected);
                    TestEnvironment.Close(view);
                    DropLinkHandlers();
                    Clean();
                }
            }
        }

        [Fact]
        public void UninstallThenReloadRemovesTrimFromTheFolderAndTheMenu()
        {
            Clean();
            InstallTrim();
            var view = OpenMainView();
            try
            {
                FindItem(view, "manageModulesToolStripMenuItem").PerformClick();
                Pump();
                // Trim was unpacked before the window opened, so its menu item exists and the
                // uninstall starts from a loaded plug-in.
                Assert.NotNull(FindItem(view, "trim"));
                TrimCard(view).BTN_Uninstall.PerformClick();
                // Uninstall only writes the product name to the delete list; the DLL stays in
                // place until the restart.
                Assert.Equal(new[] { "TrimPlugin" }, File.ReadAllLines(DeleteList));

                view = Restart(view);
                // After the restart the DLL, the menu item and the list itself are gone, and the
                // card offers Install again.
                Assert.Null(FindItem(view, "trim"));
                Assert.False(File.Exists(Path.Combine(Plugins, "TrimPlugin.dll")));
                Assert.False(File.Exists(DeleteList));
                var card = TrimCard(view);
                Assert.True(card.BTN_Install.Visible);
                Assert.Null(card.InstalledVersion);
            }
            finally { TestEnvironment.Close(view); Clean(); }
        }

        [Fact]
        public void APackageOfAHigherVersionShowsUpdate()
        {
            Clean();
            InstallTrim();
            // A repository named in the settings whose catalogue offers Trim 1.1.0.0 (1.0.0.0 is installed).
            string repository = Path.Combine(UserData, "repository");
            Directory.CreateDirectory(repository);
            string catalogue = File.ReadAllText(Path.Combine(Settings.GetRunningDirectory(), "modules", ModuleManagerUI.CatalogueFileName));
            File.WriteAllText(Path.Combine(repository, ModuleManagerUI.CatalogueFileName), catalogue.Replace("\\\"AssemblyVersion\\\":\\\"1.0.0.0", "\\\"AssemblyVersion\\\":\\\"1.1.0.0"));
            File.Copy(TrimPackage, Path.Combine(repository, "TrimPlugin.zip"), true);
            // Saved so that the window opened next reads the repository from the settings.
            Settings.Instance["ModuleRepository"] = repository;
            Settings.Instance.Save();
            var view = OpenMainView();
            try
            {
                FindItem(view, "manageModulesToolStripMenuItem").PerformClick();
                Pump();
                var card = TrimCard(view);
                Assert.Equal("1.1.0.0", card.Version);
                Assert.Equal("1.0.0.0", card.InstalledVersion);
                Assert.True(card.BTN_Update.Visible);
                // a failed download says so and keeps the button for another try
                string package = Path.Combine(repository, "TrimPlugin.zip");
                // Moving the package aside makes the download fail; it is moved back afterwards
                // for the successful attempt.
                File.Move(package, package + ".away");
                var errors = new List<string>();
                // The error box is matched by its title, and the timer presses its Ok button so
                // that PerformClick on Update can return.
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Module update");
                        if (box == null) return;
                        errors.Add(box.Text);
                        All(box).OfType<Button>().First(b => b.Text == "Ok").PerformClick();
                    };
                    timer.Start();
                    card.BTN_Update.PerformClick();
                }
                // Exactly one error box, with Update still visible, shows that a failed download
                // leaves the card ready for another try.
                Assert.Single(errors);
                Assert.True(card.BTN_Update.Visible);
                File.Move(package + ".away", package);
                card.BTN_Update.PerformClick();
                // A successful update stages the package in Pending exactly as an install does,
                // and then hides Update.
                Assert.True(File.Exists(Path.Combine(Pending, "TrimPlugin.zip")));
                Assert.False(card.BTN_Update.Visible);
            }
            finally
            {
                TestEnvironment.Close(view);
                // The empty setting and the deleted repository restore the settings for other
                // tests.
                Settings.Instance["ModuleRepository"] = "";
                Settings.Instance.Save();
                Clean();
                Directory.Delete(repository, true);
            }
        }

        // Update is offered only for a package newer than the installed one (APackageOfAHigherVersionShowsUpdate).
        [Theory]
        [InlineData("1.0.0.0", "1.0.0.0", false)]
        [InlineData("1.0.0.0", "1.1.0.0", false)]
        [InlineData("1.1.0.0", "1.0.0.0-beta", false)]
        [InlineData("2.0", "1.10", true)]       // part by part, not as the digits run together
        public void CardOffersUpdateOnlyForANewerReadableVersion(string version, string installed, bool offered)
        {
            // A bare form hosting the card is enough, but it must be shown: a control on a hidden
            // form always reports Visible as false.
            using (var form = new Form())
            {
                var card = new ModuleControlUI { Version = version, InstalledVersion = installed };
                form.Controls.Add(card);
                form.Show();
                // Equal versions, an older package and an installed version that does not parse
                // ("-beta") are all refused; 2.0 against 1.10 is offered because 2 beats 1 in the
                // first part, even though the digit runs 20 and 110 would order the other way.
                Assert.Equal(offered, card.BTN_Update.Visible);
                // The installed-version label stays visible in every case, whether or not Update
                // is offered.
                Assert.True(Named<Label>(card, "LBL_InstalledVersion").Visible);
            }
        }

        [Fact]
        public void PendingDeleteRemovesOnlyTheListedProductsThenTheList()
        {
            Clean();
            try
            {
                InstallTrim();
                // A DLL of another product stays.
                File.Copy(typeof(DarkUI.Controls.DarkButton).Assembly.Location, Path.Combine(Plugins, "DarkUI.dll"));
                // An installed name, a blank line and a name with no DLL; none of the three may
                // produce a report entry.
                File.WriteAllLines(DeleteList, new[] { "TrimPlugin", "", "NotInstalled" });
                var report = new StringBuilder();
                // report is passed by ref so the loader can append to it; the empty string
                // asserted below means nothing was reported.
                PluginLoader.DeletePendingPlugins(ref report);
                Assert.Equal(new[] { "DarkUI.dll" }, Directory.GetFiles(Plugins).Select(Path.GetFileName));
                Assert.False(File.Exists(DeleteList));
                Assert.Equal("", report.ToString());
            }
            finally { Clean(); }
        }

        [Fact]
        public void PendingPackagesAreUnpackedAndLoadedAndBadOnesReported()
        {
            Clean();
            try
            {
                Directory.CreateDirectory(Pending);
                // One valid package, one file that is not a zip and one DLL that is not an
                // assembly cover the three outcomes in a single pass.
                File.Copy(TrimPackage, Path.Combine(Pending, "TrimPlugin.zip"));
                File.WriteAllText(Path.Combine(Pending, "broken.zip"), "not a zip");
                Directory.CreateDirectory(Plugins);
                File.WriteAllText(Path.Combine(Plugins, "native.dll"), "not an assembly");
                var report = new StringBuilder();
                // Extraction runs before loading, as it does at start, so the Trim DLL unpacked
                // here is found by LoadPlugins.
                PluginLoader.ExtractPendingPlugins(ref report);
                List<IPlugin> plugins = PluginLoader.LoadPlugins(ref report);

                Assert.True(File.Exists(Path.Combine(Plugins, "TrimPlugin.dll")));
                // The good package leaves Pending once unpacked while the broken one stays; both
                // bad files are named in the report, and only Trim loads, at Tools/Trim.
                Assert.Equal(new[] { "broken.zip" }, Directory.GetFiles(Pending).Select(Path.GetFileName));
                Assert.Equal("Tools/Trim", plugins.Single().MenuPath);
                Assert.Contains("broken.zip", report.ToString());
                Assert.Contains("native.dll", report.ToString());
            }
            finally { Clean(); }
        }
    }
}
