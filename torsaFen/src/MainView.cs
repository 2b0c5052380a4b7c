/*
 * Main window of the ground station. It builds the dock windows, restores the dock layout, loads
 * plugins, checks the license and handles startup arguments, then keeps connections, the mission
 * and the map in sync. Connections live in a static MAVManager keyed by name. MavConnection and
 * IsConnected resolve the active name (activeConnection) on every access, and most shared state is
 * static so other classes can reach it. Connecting runs doConnectWorker inside a progress dialog:
 * it replaces all managed connections and raises the static Connected event. A background
 * device-manager thread rebuilds the connection drop-down every second while disconnected. Closing
 * saves the layout, window, map and theme state to Settings, which InitUI and the constructor read
 * back at the next start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Docking;
using DarkUI.Forms;
using DarkUI.Win32;
using DLogger;
using GDPlugin;
using torsaFen.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.Forms.Docking;
using torsaFen.GDCommon;
using torsaFen.GDCommon.Lic;
using torsaFen.GDMavlink;
using torsaFen.MissionStorage;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using Localization;
using MavLinkNet;
using Utilities;

namespace torsaFen
{
    public partial class MainView : Form
    {
        /// <summary>
        /// Created by InitLicense right after InitializeComponent. isLicenseValidated dereferences
        /// it, so it must exist before the license check.
        /// </summary>
        private GDCommon.Lic.License _license;

        /// <summary>
        /// Set in the constructor after the docks, hooks and timer are set up, so GetInstance
        /// returns null to anything that runs earlier.
        /// </summary>
        private static MainView m_mainViewInstance;
        private void InitLicense()
        {
            // Only creates a license when none exists, so calling it again keeps the same
            // instance.
            if ( _license == null )
                _license = new GDCommon.Lic.License();
        }

        private Boolean isLicenseValidated
        {
            get {
                    // Reads the stored license state. The constructor compares it with the online
                    // validation result to decide whether activation is needed.
                    return _license.IsValidLicense;
                }

        }
        public static MainView GetInstance()
        {
            return m_mainViewInstance;
        }


#region Delegate events

        /// <summary>
        /// Static events, shared by all subscribers. onConnected and onDisconnected raise them on
        /// the thread that calls them, so handlers that touch UI must marshal themselves.
        /// </summary>
        public static event EventHandler Connected;
        public static event EventHandler Disconnected;
        public static event EventHandler ColorModeSwitched;

#endregion
        public const string MainFormTitle = "Drone Intelligence";
        /// <summary>
        /// Empty until the first ReportDebug call, which runs DefineReportFile to choose the file
        /// path.
        /// </summary>
        private static string reportFile = "";
        public string[] StartupArgs { get { return startArgs; } }

        public static readonly ILogger log = LogManager.GetLogger();

        /// <summary>
        /// Starts true. ToggleColorTheme flips it. On close it is saved as "Light" when false and
        /// "Dark" when true, and the constructor calls ToggleColorTheme once when the setting reads
        /// "Light".
        /// </summary>
        public static bool isDayMode = true;
        public static bool isRadioLinkShow = false;
        public static bool isGuidedModeSet = false;
        public static DateTime isGuidedModeSetTime = DateTime.MinValue;
        private bool isReloadRequested = false;

        private string[] startArgs = null;
        /// <summary>
        /// Updated from the MNT_POWER_ON parameter in MAV_OnParameterReceived and read by
        /// Fan_switch to choose the next fan state.
        /// </summary>
        public int FanStatus = 0;

        public static DockMap _dockMap;
        public static DockTelemetry _dockTelemetry;
        public static DockAHRS _dockAHRS;
        internal static DockWaypointManager _dockWpManager;
        public static DockMessages _dockMessages;
        internal static DockElevationPlot _dockElevationPlot;
        public static bool drawAltitudeButtons = false;
        public static bool isNetworkAvailable = false;


        public static UnitsConverter UnitsConverter;
        public static int unitsTypeIndex;

        public static float MissionMinAirspeed = 16f;

        /// <summary> log download state bool </summary>
        public static bool LogIsDownloading = false;

        /// <summary> telemetry lost warning timeout </summary>
        public static int TelemetryWarningTimeout = 3;

        /// <summary>
        /// Holds the built-in dock windows plus widget plugins. The theme code, the View menu, the
        /// default layout and GetContentBySerializationKey all iterate or search this list.
        /// </summary>
        private readonly List<DarkDockContent> _toolWindows = new List<DarkDockContent>();

        private bool isFullscreen = false;
        private Size formPrevSize;  // To checkout the size for fullscreen toggling.
        private Point formPrevLocation;

        public ComponentResourceManager ResourceManager;
        LanguageProvider L = new LanguageProvider(typeof(MainView));
        private Thread deviceManagerThread;
        /// <summary>
        /// Loop flag for DeviceManager. StopDeviceManager clears it, and the thread exits after its
        /// current one-second sleep.
        /// </summary>
        private bool deviceManagerThreadRun = false;
        private ManualResetEvent eventHandlerCompleted = new ManualResetEvent(false);

        // MavConnection manager
        private static MAVManager mavManager = new MAVManager();
        /// <summary>
        /// Static, so every form and class sees the same active name. "main" matches the name
        /// passed in the connection arguments until a real connection name replaces it.
        /// </summary>
        protected static string activeConnection = "main";
        public event EventHandler<String> OnActiveConnectionChanged;
        public static Mission Mission = new Mission();
        public static TextLogger Logger = new TextLogger();
        /// <summary>
        /// The setter raises OnActiveConnectionChanged only when the name differs. Assigning the
        /// current name again does nothing.
        /// </summary>
        public string ActiveConnection {

            get
            {
                return activeConnection;
            }
            set
            {
                if (!activeConnection.Equals(value))
                {
                    activeConnection = value;
                    if (OnActiveConnectionChanged != null)
                        OnActiveConnectionChanged.Invoke(this, activeConnection);
                }
            }
        }
        public static int MavManagerCapacity { get { return mavManager.GetAllConnections().Count; } }
        /// <summary>
        /// The lookup runs on every access, so two reads in a row can return different objects if
        /// the active name changes between them, and null when no connection has that name.
        /// </summary>
        public static MAVConnection MavConnection { get { return mavManager.GetByName(activeConnection); } }

        public static MAVConnection GetConnectionByName(String connectionName)
        {
            return mavManager.GetByName(connectionName);
        }
        /// <summary>
        /// False when no connection has the active name, so callers can test this before touching
        /// MavConnection.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                var main = mavManager.GetByName(activeConnection);
                if (main != null)
                    return main.IsConnected;
                return false;
            }
        }
        /// <summary>
        /// The mission counts as locked while the active vehicle reports armed; false without a
        /// connection.
        /// </summary>
        public static bool MissionLocked
        {
            get
            {
                var main = mavManager.GetByName(activeConnection);
                if (main != null)
                    return main.CurrentState.IsVehicleArmed;
                return false;
            }
        }

        /// <summary>
        /// Collects position, yaw and name for every connected vehicle whose position with altitude
        /// is valid. Disconnected ones and those without a valid fix are skipped.
        /// </summary>
        public static List<Tuple<PointLatLng,float,String>> GetPlanesPositions()
        {
            List<Tuple<PointLatLng, float, String>> retVal = new List<Tuple<PointLatLng, float, String>>();
            var connections = mavManager.GetAllConnections();
            foreach (var connection in connections)
            {
                if((connection.IsConnected) && (connection.CurrentState.VehiclePositionAlt.isValid()))
                {
                    retVal.Add(new Tuple<PointLatLng, float, String>(connection.CurrentState.VehiclePosition, connection.CurrentState.VehicleYaw,connection.ConnectionName));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Replays a telemetry log as one connection with system ID 1. Its name TLOG_LOCAL is what
        /// BTN_Connect_Click checks to skip the parameter hooks and mission download.
        /// </summary>
        private List<MAVConnection> CreateConnection(ConnectionProgressReporterDialog reporter, String tLogFileName)
        {
            List<MAVConnection> ret = new List<MAVConnection>();
            ret.Add(new MAVConnection(
                        reporter,
                        "tlog://" + tLogFileName,
                        1,
                        "TLOG_LOCAL"));
            return ret;
        }
        /// <summary>
        /// Builds connections from a saved .uav config found by name. Each UAV in the config can
        /// add up to two connections (endpoints and channels), and all of them are returned for
        /// doConnectWorker to register.
        /// </summary>
        private List<MAVConnection> CreateConnection(ConnectionProgressReporterDialog reporter, String uavFileName,String connectionName)
        {
            int systemID = 0;
            List<MAVConnection> ret = new List<MAVConnection>();
            ConnectionConfig config = ConnectionConfigs.GetInstance().GetByName(uavFileName);
            if(config.Uavs.Count > 0)
            {
                config.Uavs.ForEach((uav) =>
                {
                    if(uav.Endpoints.Count == 1)
                    {
                        ConnectionEndpoint point = uav.Endpoints.First();
                        systemID = 0;
                        if (config.SystemID.Length > 0)
                        {
                            int.TryParse(config.SystemID, out systemID);
                        }
                        ret.Add(new MAVConnection
                    (
                        reporter,
                        "udp://" + point.Address + ":" + point.Port + ":" + point.ListeningPort + ":" + point.Key,
                        systemID,
                        uav.UavSystemName + "-" + point.Address + ":" + point.Port + "/" + point.ListeningPort
                    ));
                    }
                    // Several endpoints become one connection over all of them. A UAV with
                    // channels adds a further connection, and both use the same "-channels" name.
                    if (uav.Endpoints.Count > 1)
                    {
                        ret.Add(new MAVConnection(reporter, uav.Endpoints.ToArray(), uav.UavSystemName + "-channels"));
                    }
                    if (uav.Channels.Count > 0)
                        ret.Add(new MAVConnection(reporter, uav.Channels.ToArray(), uav.UavSystemName + "-channels"));
                });
            }
            else
            {
                // A config without a UAV list uses its top-level address and port. Both must be
                // non-empty; otherwise the user is told and null is returned, which
                // doConnectWorker reports as a failed creation.
                if (config.SystemID.Length > 0)
                    int.TryParse(config.SystemID, out systemID);
                if(config.Address.Length>0 && config.Port.Length>0)
                {
                    ret.Add(new MAVConnection
                        (
                            reporter,
                            "udp://" + config.Address + ":" + config.Port + ":" + config.ListeningPort + ":" + config.Key,
                            systemID,
                            connectionName
                        ));
                }
                else
                {
                    System.Windows.MessageBox.Show("Please check uav file. Wrong format.");
                    return null;
                }
            }
            return ret;
        }
        private List<MAVConnection> CreateConnection(ConnectionProgressReporterDialog reporter, String portname, String baud,String connectionName)
        {
            if (portname == null)
                return null;
            if(portname.Length==0)
            {
                System.Windows.MessageBox.Show("Please select Port");
                return null;
            }
            List<MAVConnection> ret = new List<MAVConnection>();
            int systemID = 0;
            ret.Add(new MAVConnection
                        (
                            reporter,
                            "serial://" + portname + ":" + baud,
                            systemID,
                            portname + ":" + baud
                        ));
            return ret;
        }

        /// <summary>
        /// Collects a new UDP connection through a chain of dialogs. Cancelling the address or port
        /// returns an empty string, which doConnectWorker rejects as an empty target. Otherwise the
        /// returned name is looked up as a UAV_FILE config.
        /// </summary>
        private String ConfigureNewConnection()
        {
            ValueInputDialog input;
            ConnectionConfig newConfig = new ConnectionConfig();
            newConfig.Key = "";
            newConfig.Name = "";
            newConfig.SystemID = "1";
            newConfig.ListeningPort = "";
            newConfig.Uavs = new List<UavSystem>();


            input = new ValueInputDialog("Enter Vehicle address: ", "");
            if (input.Result == DialogResult.OK)
            {
                newConfig.Address = input.Value;
            }
            else
                return String.Empty;

            input = new ValueInputDialog("Enter destination port(14550): ", "14550", float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel");
            if (input.Result == DialogResult.OK)
            {
                newConfig.Port = input.Value;
            }
            else
                return String.Empty;

            // The listening port is optional; cancelling keeps it empty.
            input = new ValueInputDialog("Enter listen port(0): ", "");
            if (input.Result == DialogResult.OK)
            {
                newConfig.ListeningPort = input.Value;
            }
            // Setting connection encryption key.
            do
            {
                // The key must decode from Base64 to exactly 32 bytes. A 44-character Base64
                // string of 32 bytes passes, anything else shows an error and asks again. Skip
                // clears the key and ends the loop.
                input = new ValueInputDialog("Enter encryption key AES-256 (optional): ", "", float.MinValue, float.MaxValue, false, false, "Confirm", "Skip");
                if (input.Result == DialogResult.OK)
                {
                    newConfig.Key = input.Value;
                    try
                    {
                        byte[] key = Convert.FromBase64String(newConfig.Key);
                        if (key.Length != 32)
                            throw new Exception();
                        break;
                    }
                    catch
                    {
                        DarkMessageBox.ShowError("Wrong AES key length.", "AES key error", DarkDialogButton.Ok);
                    }

                }
                else
                {
                    newConfig.Key = "";
                    break;
                }
            } while (input.Result == DialogResult.OK);

            // Setting UAV system ID.
            input = new ValueInputDialog("Enter UAV system ID (default is 1): ", "1", float.MinValue, float.MaxValue, true, false, "Confirm", "Skip");
            if (input.Result == DialogResult.OK)
            {
                // byte.TryParse fails on values such as "300" or "abc" and leaves 0, which shows
                // the error and keeps the default "1".
                byte sysId = 0;
                byte.TryParse(input.Value, out sysId);
                if (sysId <= 0 || sysId > 255)
                {
                    // The default ID stays.
                    DarkMessageBox.ShowError("Wrong UAV system ID. (must be in range 1-255)", "System ID error", DarkDialogButton.Ok);
                }
                else
                    newConfig.SystemID = input.Value;
            }

            // Setting connection name.
            newConfig.Name = newConfig.Address.ToString();
            // The suggested name is the address, with "-AES" appended when a key was given, so the
            // two kinds are told apart in the drop-down.
            if (newConfig.Key.Length > 0)
            {
                newConfig.Name += "-AES";
            }
            do
            {
                // Saving name of connection to a list.
                input = new ValueInputDialog("Enter connection name to save (optional): ", newConfig.Name, float.MinValue, float.MaxValue, false, false, "Confirm", "Skip");
                // An empty name or one that already exists asks again. A new name is written to
                // Name.uav and shown in the drop-down. Skip leaves the loop without writing any
                // file.
                if (input.Result == DialogResult.OK)
                {
                    newConfig.Name = input.Value;
                    if (newConfig.Name.Length == 0)
                        continue;

                    // Relies on GetByName returning a config whose Name is null when nothing
                    // matches.
                    if (ConnectionConfigs.GetInstance().GetByName(newConfig.Name).Name != null)
                    {
                        DarkMessageBox.ShowWarning("Given connection name is already exists. Please enter other name.", "Connection exists.", DarkDialogButton.Ok);
                        continue;
                    }
                    ConnectionConfigs.GetInstance().WritetoFile((newConfig.Name + ".uav"), newConfig);
                    CMB_ConnectionDropDown.Text = newConfig.Name;

                }
                break;
            } while(input.Result == DialogResult.OK);
        
            // The config is added to the in-memory list even when saving was skipped, so the
            // connect attempt that follows can still find it by name.
            ConnectionConfigs.GetInstance().Configs.Add(newConfig);

            return newConfig.Name;
        }

        /// <summary>
        /// Order matters: settings are loaded before the docks are built, the docks before InitUI
        /// and the event hooks, plugins before the layout is restored and the window menu built,
        /// and the license and start arguments last.
        /// </summary>
        public MainView(bool startModuleManager = false, bool ignoreLicenseCheck = false, string[] args = null)
        {
            InitializeComponent();
            InitLicense();
            KeyDown += new KeyEventHandler(ParsekeyAction);

            // Initialize startup arguments.
            if(args != null)
            {
                // A private copy is kept for StartupArgs, so the caller's array can change without
                // affecting it.
                startArgs = new string[args.Length];
                Array.Copy(args, startArgs, args.Length);
            }

            try
            {
                // A failed settings load is written to the debug report, and startup continues
                // with whatever Settings holds.
                Settings.Instance.Load();
            }
            catch (Exception ex)
            {
                ReportDebug("There was a problem when reading torsafen_config.xml.\n" + ex.ToString());
            }

            // Cleaning useless files
            // Some files are useless and required to be deleted.
            DeleteOldOrEmptyFiles(Path.Combine(Settings.GetUserDataDirectory(), Settings.GetDefaultLogDir()), "*.*", 30);
            // Debug reports are kept for 90 days, flight logs for 30. Empty files in either folder
            // are deleted whatever their age.
            DeleteOldOrEmptyFiles(Path.Combine(Settings.GetUserDataDirectory(), "debug_logs"), "*.*", 90);
           

            try
            {
                // Message colors are loaded before anything posts to the messages panel, including
                // the test messages at the end of the constructor.
                Translate.MessageColorManager.GetMessageColors();
            }
            catch 
            {
                ReportDebug("There was a problem when reading message_colors.json.");
            }
            //Read translation dictionaries.
            try
            {
                Translate.Translate.ReadTranslation();
            }
            catch (Exception e)
            {
                ReportDebug("There was a problem when reading Translation dictionaries.\n" + e.ToString());
            }

            // Make sure scroll wheel works.
            Application.AddMessageFilter(new ControlScrollFilter());
            // The dock panel's drag and resize filters are registered for the whole application,
            // so they see mouse messages aimed at any window.
            Application.AddMessageFilter(DockPanel.DockContentDragFilter);
            Application.AddMessageFilter(DockPanel.DockResizeFilter);

            


            // Only the exact strings "METRIC" and "IMPERIAL" initialize the converter.
            // unitsTypeIndex is copied whenever the setting exists, even for an unknown value.
            UnitsConverter = new Utilities.UnitsConverter();

            // Check if units has been changed.
            {
                var imperialUnitsSetting = Settings.Instance["Units"];
                if (imperialUnitsSetting != null)
                {
                    switch (imperialUnitsSetting.ToString())
                    {
                        case "METRIC":
                            { UnitsConverter.Initialize(UNITS_TYPE.METRIC); }
                            break;
                        case "IMPERIAL":
                            { UnitsConverter.Initialize(UNITS_TYPE.IMPERIAL); }
                            break;
                    }
                unitsTypeIndex = UnitsConverter.unitsTypeIndex;
                }
            }

            // Hide some tools if not testing
            if (Settings.Instance["testCompass"] == null) Settings.Instance["testCompass"] = "False";
            // A missing setting is written as "False", which hides the item. The comparison is
            // case-sensitive, so "false" in the config shows the compass tool.
            if (Settings.Instance["testCompass"] == "False") CompassToolStripMenuItem.Visible = false;

            if (Settings.Instance["FanOnOff"] == null) Settings.Instance["FanOnOff"] = "False";
            // Same rule for the fan switch item: only the exact string "False" hides it.
            if (Settings.Instance["FanOnOff"] == "False") switchFanToolStripMenuItem.Visible = false;

            // Initialize docking panels.
            _dockAHRS = new DockAHRS();
            // The docks must exist before InitUI, which positions _dockMap, and before
            // RestoreDockLayout, which finds them through _toolWindows.
            _dockTelemetry = new DockTelemetry();
            _dockMessages = new DockMessages();
            _dockMap = new DockMap();
            _dockElevationPlot = new DockElevationPlot();
            _dockWpManager = new DockWaypointManager();
            // The order of this list sets the order of the View menu items and the order in which
            // the default layout adds windows, which the fixed Controls indexes in
            // RestoreDockLayout depend on.
            _toolWindows.Add(_dockAHRS);
            _toolWindows.Add(_dockTelemetry);
            _toolWindows.Add(_dockMessages);
            _toolWindows.Add(_dockElevationPlot);
            _toolWindows.Add(_dockWpManager);
            _toolWindows.Add(_dockMap);

            // UI Has been loaded but not yet displayed
            InitUI();

            // Hook into datasource events.
            HookEvents();

            // Hook events to top ribbon actions
            HookEventsTopActions();

            //Startup UI Status Observer timer

            InitializeObserverTimer();
            // The timer starts before the form is shown; its tick handler copes with a missing
            // connection.
            StartObserverTimer();

            // Set main view singleton

            m_mainViewInstance = this;

            // Plugins

            try
            {
                // Plugins load before the layout is restored, so widget windows already in
                // _toolWindows can be placed by their serialization keys.
                ReadPlugins();
            }
            catch (Exception ex)
            {
                ReportDebug("ReadPlugins failed with error: " + ex.ToString());
            }
            // Restore docking layout.
            RestoreDockLayout();

            // Window menu
            InitWindowMenu();
            // The window menu is built after plugins, so widget windows appear in it, and the
            // checks then reflect the restored layout.
            BuildWindowMenu();

            // Uses isNetworkAvailable, which HookEvents set through GetIsNetworkAvailable during
            // the earlier hook step.
            ToggleMapCacheMode();

            // Blocks construction until the update service answers or fails.
            upDateReminder();

            // License check.
            if (!ignoreLicenseCheck)
            {
                // If the stored license is invalid, activation is shown. If it is valid but the
                // online check answered false, the registry entry is removed first. If the online
                // check threw, the stored license is kept.
                bool licenseValidationResult = false;
                bool wasErrorTriggered = false;
                try
                {
                    licenseValidationResult = LicenseValidator.Instance().Validate(_license.GetGuid());
                }
                catch
                {
                    wasErrorTriggered = true;
                }

                if (!isLicenseValidated)
                {
                    // ShowActivationForm disables this form while the activation window is open.
                    ShowActivationForm();
                }
                else if (!wasErrorTriggered && !licenseValidationResult)
                {
                    // When the current license is expired we need to remove it from registry.
                    // This action starts the activation cycle with new activation data.
                    LicenseValidator.Instance().RemoveRegistryEntry(_license.GetGuid());
                    ShowActivationForm();
                }
            }

            // Startargs
            if (startModuleManager)
                CreateActivateDocument(new ModuleManager.ModuleManagerUI(), "ModuleManagerUI");
            // Applies the saved culture and marks the menu. Only "en" (compared
            // case-insensitively) marks English; any other saved value marks the Ukrainian item.
            if (Settings.Instance.ContainsKey("Language") && !String.IsNullOrEmpty(Settings.Instance["Language"]))
            {
                ChangeLanguage(CultureInfoEx.GetCultureInfo(Settings.Instance["Language"]));
                if (Settings.Instance["Language"].ToLower() == "en")
                    englishToolStripMenuItem.Text = "✅ En-US";
                else
                    ukrainianToolStripMenuItem.Text = "✅ Uk-UA";
            }

            // Ambient light changes.
            if (Settings.Instance["ColorTheme"] != null)
            {
                // A saved "Light" flips isDayMode from its default true to false, which restores
                // the theme saved by MainView_FormClosing.
                if (Settings.Instance["ColorTheme"].Equals("Light"))
                    ToggleColorTheme();
            }

            // A small state machine over the arguments: "--connect" makes the next argument a
            // serial port to connect to, an existing .uav file connects with its config, and an
            // existing .plan file is loaded once the window handle exists. For example,
            // {"--connect","COM5","m.plan"} connects COM5 and loads m.plan.
            if (startArgs != null)
            {
                String FSM = "";
                foreach (String arg in args)
                {
                    // A pending state consumes exactly one argument and is then cleared. A
                    // trailing "--connect" with nothing after it is ignored.
                    if (!FSM.Equals(""))
                    {
                        switch (FSM)
                        {
                            // --connect 
                            case "--connect":
                                /* serial port parameter passed.
                                 * This is a high priority parameter, and if added then automatic connection
                                 * will be performed after GCS UI startup.
                                 */
                                SilentConnectAction(arg);
                                break;
                        }
                        FSM = "";
                    }
                    else
                    {
                        if (arg.Equals("--connect"))
                        {
                            FSM = "--connect";
                        }
                        else if (arg.EndsWith(".uav"))
                        {
                            // UAV config file link was passed to GCS as startup parameter.
                            if (File.Exists(arg))
                            {
                                ConnectionConfig config = ConnectionConfigs.GetInstance().ReadFromFile(arg);
                                SilentConnectAction(config);
                            }
                        }
                        else if (arg.EndsWith(".plan"))
                        {
                            if (File.Exists(arg))
                                HandleCreated += (s, e) =>
                            {
                                Mission.LoadFromFile(arg);
                                Text = MainFormTitle + " " + getAppVersion() + " [" + Mission.MissionFilename + "]";
                                _dockMap.GDMap.MapControl.ZoomAndCenterMarkers("objects");
                                // Marked dirty so the blinking upload warning appears once
                                // connected.
                                Mission.IsDirty = true;
                            };
                        }
                    }

                }
            }
            // Test mode posts one sample message per configured severity. Further test messages
            // come from a JSON file in the user data folder that maps message text to severity.
            if(Settings.Instance.ContainsKey("TestColors") && Settings.Instance["TestColors"] == "True")
            {
                // Test Output coloring.
                foreach (var level in Translate.MessageColorManager.MessageColors)
                {
                    String tmp_Level = level.Key;
                    Translate.MessageColorManager.AddMessage("Severity "+tmp_Level, "Test", tmp_Level, nameof(DockMessages), false);
                }
                // Test custom messages
                if (Settings.Instance.ContainsKey("testMessages") && !String.IsNullOrWhiteSpace(Settings.Instance["testMessages"]))
                {
                    var configFile = Path.Combine(Dir.UserData,Settings.Instance["testMessages"]);
                    if (File.Exists(configFile))
                    {
                        var tcfg = JsonFile.Read<Dictionary<String, String>>(configFile);
                        foreach (KeyValuePair<String, String> item in tcfg)
                        {
                            String tmp_Level = item.Value;
                            String tmp_Msg = item.Key + " severity: " + tmp_Level;
                            Translate.MessageColorManager.AddMessage(tmp_Msg, "Test", tmp_Level, nameof(DockMessages), false);
                        }
                    }
                }
            }
        }

        private string getAppVersion()
        {
            string[] version = Application.ProductVersion.Split('.');
            return version[0] + "." + version[1] + "." + version[2];
        }

        private void ShowActivationForm()
        {
            // The main form stays disabled while the activation window shows; nothing in this
            // method enables it again.
            this.Enabled = false;
            var activationForm = new LicenseForm(_license.GetGuid())
            {
                TopMost = true,
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.None
            };
            activationForm.Show();
        }

        // Script to serialize dockPanel
        private void SerializeDockPanel(string filename)
        {
            // Writes the dock panel's current state as JSON. RestoreDockLayout and
            // GetSerializationKeysFromConfig read this file back.
            DockPanelState state = DockPanel.GetDockPanelState();
            JsonFile.Write(state, filename);
        }

        /// <summary>
        /// Returns false when the file is missing or reading or restoring throws. After a restore,
        /// any region wider or taller than the panel is reset to 325 wide or 230 high, so a layout
        /// saved on a larger screen still fits.
        /// </summary>
        private bool DeserializeDockPanel(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    DockPanelState state = JsonFile.Read<DockPanelState>(filename);
                    DockPanel.RestoreDockPanelState(state, GetContentBySerializationKey);
                    for (int i = 0; i < DockPanel.Controls.Count; i++)
                    {
                        if (DockPanel.Controls[i].Width > DockPanel.Width)
                            DockPanel.Controls[i].Width = 325;
                        if (DockPanel.Controls[i].Height > DockPanel.Height)
                            DockPanel.Controls[i].Height = 230;
                    }
                    return true;
                }
                catch(Exception ex)
                {
                    log.Warning("Read dock panel failed.", ex);
                    return false;
                }
            } else return false;
        }

        /// <summary>
        /// Only windows registered in _toolWindows can be restored. Keys that match nothing, such
        /// as document keys, return null.
        /// </summary>
        private DarkDockContent GetContentBySerializationKey(string key)
        {
            return _toolWindows.Find(x => x.SerializationKey == key);
        }

        // Restore DockPanel
        private void RestoreDockLayout()
        {
            // Tries the user's saved layout first, then the defaultLayout.xml shipped next to the
            // executable, then a built-in arrangement. Whichever fallback is used, the result is
            // saved as the user layout, so the next start reads that file.
            string appDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string torsaFenRootFolder = appDataLocation + Path.DirectorySeparatorChar + "torsaFen" + Path.DirectorySeparatorChar;
            string configPath = Path.Combine(torsaFenRootFolder, "dockpanel.config");
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string assemblyFolderPath = Path.GetDirectoryName(assemblyPath);
            string defaultLayout = Path.Combine(assemblyFolderPath, "xml_definitions", "defaultLayout.xml");

            if (!DeserializeDockPanel(configPath))
            {
                if (!DeserializeDockPanel(defaultLayout))
                {
                    // Default layout.
                    _dockAHRS.DefaultDockArea = DarkDockArea.Left;
                    _dockTelemetry.DefaultDockArea = DarkDockArea.Left;
                    _dockMessages.DefaultDockArea = DarkDockArea.Left;
                    _dockWpManager.DefaultDockArea = DarkDockArea.Right;
                    _dockElevationPlot.DefaultDockArea = DarkDockArea.Bottom;

                    foreach (DarkDockContent toolWindow in _toolWindows)
                        DockPanel.AddContent(toolWindow);
                    // These indexes assume the order in which AddContent created the regions from
                    // the default dock areas just set; the fixed sizes are in pixels.
                    DockPanel.Controls[1].Height = 230;
                    DockPanel.Controls[2].Width = 325;
                    DockPanel.Controls[3].Width = 245;

                    foreach (DarkDockContent toolWindow in _toolWindows)
                    {
                        // Each window's container is sized to the window's minimum size, or to
                        // 300x300 when no minimum is set.
                        if (toolWindow.MinimumSize.Width == 0)
                            toolWindow.Parent.Size = new Size(300, 300);
                        else
                            toolWindow.Parent.Size = toolWindow.MinimumSize;

                    }
                }
                // Save new layout.
                SerializeDockPanel(configPath);
            }
        }


        // Will restart application.
        // 1. Close GCS.
        // 2. Open new GCS instance.
        // 3. Kill old GCS instance.
        // Return.
        // true if restart has been performed.
        // false if cancelled.
        public Boolean RestartApp()
        {
            // Asks for confirmation only while connected with telemetry younger than 3 s. Setting
            // isReloadRequested stops MainView_FormClosing from asking a second time.
            if (IsConnected && MavConnection.CurrentState.telemetryLostSeconds < 3.0F)
            {
                if (DarkUI.Forms.DarkMessageBox.ShowWarning("UAV is still connected. Exit GCS anyway?", "Exit GCS?", DarkUI.Forms.DarkDialogButton.YesNo) == DialogResult.No)
                    return false;
                isReloadRequested = true;
            }
            String gcsFile = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // Close runs the normal closing path first, so the layout and settings are saved
            // before the new instance starts and reads them.
            this.Close();
            var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = gcsFile;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.Arguments = (Type.GetType("Mono.Runtime") != null ? "\"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\" " : "") + "--module_manager"; // under Mono gcsFile is the mono binary
            process.Start();
            try
            {
                // The old process is killed right after the new one starts; a failure to kill is
                // ignored.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch
            {
            }
            return true;
        }
        /// <summary>
        /// Deletes pending plugins, then extracts new ones, then loads. Messages from every step
        /// collect in sb and are written to the debug report at the end.
        /// </summary>
        private void ReadPlugins()
        {
            StringBuilder sb = new StringBuilder();
            PluginLoader.DeletePendingPlugins(ref sb);
            PluginLoader.ExtractPendingPlugins(ref sb);
            var plugins = PluginLoader.LoadPlugins(ref sb);
            if (plugins == null)
                return;
            ToolStripDropDownButton newMenuItem = new ToolStripDropDownButton()
            {
                Name = "Plugins",
                Alignment = ToolStripItemAlignment.Left,
                Text = "Plugins"
            };
            // Keys from the saved layout decide which widget menu items start out checked.
            var layout = this.GetSerializationKeysFromConfig();
            // Plugins run start
            foreach (IPlugin plugin in plugins)
            {
                try
                {
                    plugin.RunOnStart();
                    // This goes through every single Plugin assembly, grabbing its name, specified menu path, and
                    // run type, then using that information to arrange the menus and configure the display method.
                    // Subscribes Plugin.RunOnClose() to GCS main FormClosing
                    this.FormClosing += (object sender, FormClosingEventArgs e) => { plugin.RunOnClose(); };

                    if (plugin.MenuPath.Length > 0)
                    {
                        var newItem = new ToolStripMenuItem(plugin.Name);
                        newItem.Name = plugin.Name.ToLower().Replace(' ', '_');

                        if (plugin.GetType().GetProperty("Icon") != null)
                        {
                            newItem.Image = ((Image)plugin.GetType().GetProperty("Icon").GetValue(plugin));
                        }

                        // The key replaces spaces with underscores, so "My Tool" becomes
                        // "PG_My_Tool". Menu clicks, widget registration and the saved layout all
                        // match on it.
                        var serializationKey = "PG_" + plugin.Name.Replace(" ", "_");

                        newItem.Click += (object sender, EventArgs e) =>
                        {
                            // The click toggles the plugin window. If a docked tool window with
                            // the same key exists it is closed and the item unchecked. Otherwise
                            // the UI is added, and the check reflects whether adding worked. Run
                            // is called only while the item is unchecked.
                            if (!newItem.Checked)
                                plugin.Run();
                            
                            if (plugin.pluginUI != null)
                            {
                                plugin.pluginUI.SerializationKey = serializationKey;

                                plugin.pluginUI.DockText = plugin.Name;
                                
                                for(int i = 0; i < DockPanel.Controls.Count;i++)
                                {
                                    foreach (Control con in DockPanel.Controls[i].Controls)
                                    {
                                        if (con is DarkDockGroup group)
                                        {
                                            foreach (var frame in con.Controls)
                                            {

                                                if (frame is DarkToolWindow toolWindow)
                                                    if (toolWindow.SerializationKey == plugin.pluginUI.SerializationKey)
                                                    {
                                                        toolWindow.Close();
                                                        (sender as ToolStripMenuItem).Checked = false;
                                                        return;
                                                    }
                                                    
                                            }
                                        }
                                    }
                                }
                                DockPanel.AddContent(plugin.pluginUI);
                                (sender as ToolStripMenuItem).Checked = DockPanel.ContainsContent(plugin.pluginUI);

                                // Closing the window from its own close button also clears the
                                // menu check.
                                plugin.pluginUI.WindowClosed += (UI_sender, UI_e) =>
                                {
                                    newItem.Checked = false;
                                };
                            }
                        };

                        // A widget's UI is created at load time and added to _toolWindows, so the
                        // layout restore can dock it. Its item starts checked when the saved
                        // layout contains its key.
                        if (plugin.isWidget)
                        {
                            if (plugin.pluginUI == null)
                                plugin.Run();
                            if (plugin.pluginUI != null)
                            {
                                plugin.pluginUI.SerializationKey = serializationKey;
                                plugin.pluginUI.DockText = plugin.Name;
                                _toolWindows.Add(plugin.pluginUI);
                                if (layout.Contains(serializationKey))
                                    newItem.Checked = true;
                            }
                        }


                        // With a slash in the path, only the first segment is used. A top-level
                        // drop-down whose Text equals it gets the item. Otherwise a new root is
                        // inserted after the item named InsertAfter, or appended at the end.
                        // "Tools/Foo" lands under Tools.
                        if (plugin.MenuPath.Split('/').Length > 1)
                        {
                            string[] path = plugin.MenuPath.Split('/');
                            bool itemPlaced = false;
                            foreach (object item in TopMenuToolStrip.Items)
                            {
                                ToolStripDropDownButton ptr = item as ToolStripDropDownButton;
                                if (ptr != null)
                                {
                                    if (ptr.Text.Equals(path[0]))
                                    {
                                        itemPlaced = true;
                                        ptr.DropDownItems.Add(newItem);
                                        break;
                                    }

                                    ToolStripItem ptrItem = item as ToolStripItem;

                                    if (ptrItem != null)
                                    {
                                        if (!String.IsNullOrWhiteSpace(plugin.InsertAfter))
                                        {
                                            if (plugin.InsertAfter == ptrItem.Name)
                                            {
                                                itemPlaced = true;
                                                ToolStripDropDownButton rootItem = new ToolStripDropDownButton() { Text = path[0] };
                                                rootItem.DropDownItems.Add(newItem);
                                                var atIndex = TopMenuToolStrip.Items.IndexOf(ptrItem);
                                                if (atIndex >= 0)
                                                {
                                                    TopMenuToolStrip.Items.Insert(atIndex + 1, rootItem);
                                                }

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (!itemPlaced)
                            {
                                ToolStripDropDownButton rootItem = new ToolStripDropDownButton() { Text = path[0] };
                                rootItem.DropDownItems.Add(newItem);
                                TopMenuToolStrip.Items.Add(rootItem);
                            }
                        }
                        else
                        {
                            // A path without a slash groups the item under a submenu of that name
                            // inside the Plugins drop-down, created on first use.
                            ToolStripMenuItem found = null;
                            foreach (ToolStripMenuItem menuItem in newMenuItem.DropDownItems)
                            {
                                if (menuItem.Text == plugin.MenuPath)
                                    found = menuItem;
                            }
                            if (found == null)
                            {
                                found = new ToolStripMenuItem()
                                {
                                    Name = plugin.MenuPath,
                                    Alignment = ToolStripItemAlignment.Left,
                                    Text = plugin.MenuPath
                                };
                                newMenuItem.DropDownItems.Add(found);
                            }
                            found.DropDownItems.Add(newItem);
                        }

                        // The Plugins drop-down is put on the strip once it holds at least one
                        // submenu.
                        if (newMenuItem.DropDownItems.Count > 0)
                            TopMenuToolStrip.Items.Add(newMenuItem);
                    }
                }
                catch (Exception ex)
                { // If a plugin crashes, or is incompatible, skip it
                    // A plugin that throws is skipped and logged, so other plugins still load.
                    sb.AppendLine("Plugin " + plugin.Name + " was not loaded, Error:"+ex.Message);
                    log.Error("Plugin " + plugin.Name + " was not loaded, skipped", ex);
                }
            }
            if (sb.Length > 0)
                ReportDebug(sb.ToString());
        }
        // Returns serialization keys of the contents stored in the saved dock panel layout.
        private List<String> GetSerializationKeysFromConfig()
        {

            // Flattens the content keys of every group in every region of the saved layout into
            // one list; duplicates are kept.
            String appDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String torsaFenRootFolder = appDataLocation + Path.DirectorySeparatorChar + "torsaFen" + Path.DirectorySeparatorChar;

            String fileName = Path.Combine(torsaFenRootFolder, "dockpanel.config");

            var dpState = JsonFile.Read<DockPanelState>(fileName);
            List<String> serializationKeys = new List<string>();
            foreach (var region in dpState.Regions)
            {
                foreach (var group in region.Groups)
                {
                    serializationKeys.AddRange(group.Contents.ToArray());
                }
            }
            return serializationKeys;
        }
        #region Telemetry
        

        // Opens a new thread for connection devices manipulations.
        // This function is being called from HookEvents.
        private void StartDeviceManager()
        {
            // Background, lowest-priority thread, so it never keeps the process alive and yields
            // to UI work.
            deviceManagerThread = new Thread(DeviceManager);
            deviceManagerThread.IsBackground = true;
            deviceManagerThread.Priority = ThreadPriority.Lowest;
            deviceManagerThread.Name = "Device Manager Thread";
            deviceManagerThreadRun = true;
            deviceManagerThread.Start();
        }

        // Executes connection thread search devices.
        private void DeviceManager()
        {
            // Once per second. While disconnected it enables the drop-down and rebuilds the menu;
            // while connected it disables the drop-down so the connection cannot be switched.
            while (deviceManagerThreadRun)
            {
                if (!IsConnected)
                {
                    try
                    {
                        // Posting needs a window handle, so nothing is posted before the form is
                        // created.
                        if (this.Created)
                        {
                            this.BeginInvoke((MethodInvoker)delegate () {
                                CMB_ConnectionDropDown.Enabled = true;

                            });
                        }
                    }
                    catch(Exception ex)
                    {
                        log.Warning("Can't invoke CMB_SerialPort", ex);
                    }
                    RebuildConnectionMenu();
                }
                else
                {
                    try
                    {
                        this.BeginInvoke((MethodInvoker)delegate () {
                            CMB_ConnectionDropDown.Enabled = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Can't invoke CMB_SerialPort in thread", ex);
                    }


                }
                Thread.Sleep(1000);
            }
        }

        // Applies current color theme to connection menu.
        private void ApplyThemeToConnectionMenu()
        {
            // Only the drop-down buttons that AddConnectionToDropDown creates are recolored;
            // separators are skipped. isDayMode false gives black text, true gives white.
            foreach (var item in CMB_ConnectionDropDown.DropDownItems)
            {
                if (item is ToolStripDropDownButton dbItem)
                {
                    if (!isDayMode)
                        dbItem.ForeColor = Color.Black;
                    else
                        dbItem.ForeColor = Color.White;
                    dbItem.Invalidate();
                }
            }
        }

        // Rebuilds connection menu subitems.
        private void RebuildConnectionMenu(bool forceRebuild = false)
        {
            // Runs on the device-manager thread. A change in the count of .uav files reloads the
            // configs. Any new serial port, or an item count that differs from ports + 5 fixed
            // items + configs, forces a rebuild.
            try
            {
                // Controls the menu enabled state.
                String path = Dir.UserData;
                var uavFiles = Directory.GetFiles(path, "*.uav", SearchOption.TopDirectoryOnly);
                // Update connection config if there are changes
                if (uavFiles.Length != ConnectionConfigs.GetInstance().Count)
                    ConnectionConfigs.GetInstance().ReadAllFromDirectory(path);

                string[] ports = Helpers.GetPortNames();
                foreach (string name in ports)
                {
                    bool found = false;
                    foreach (ToolStripItem stripItem in CMB_ConnectionDropDown.DropDownItems)
                        if (stripItem.Text.Equals(name))
                        {
                            found = true;
                            break;
                        }

                    if (!found)
                    {
                        forceRebuild = true;
                        break;
                    }
                }
                int autoItems = 5; // AUTO,Add new..,TLogReply...,2x split item
                // For example, 2 ports and 3 configs expect 10 items; plugging in a third port
                // forces a rebuild even before the count is compared.
                if ((CMB_ConnectionDropDown.DropDownItems.Count != (ports.Length + autoItems + ConnectionConfigs.GetInstance().Count)) || forceRebuild)
                {
                    if (this.Created)
                    {
                        // The rebuild is posted to the UI thread and always produces the same
                        // order: AUTO, ports, separator, saved configs, separator, "Add new...",
                        // "TLog replay...".
                        this.BeginInvoke((MethodInvoker)delegate ()
                        {
                            CMB_ConnectionDropDown.DropDownItems.Clear();
                            AddConnectionToDropDown("AUTO");
                            foreach (string name in ports)
                            {
                                AddConnectionToDropDown(name, Resources.radioTelemetry);
                            }
                            CMB_ConnectionDropDown.DropDownItems.Add(new ToolStripSeparator());

                            foreach (ConnectionConfig config in ConnectionConfigs.GetInstance().Configs.ToList<ConnectionConfig>())
                            {
                                AddConnectionToDropDown(config.Name, Resources.lte_telemetry);
                            }
                            CMB_ConnectionDropDown.DropDownItems.Add(new ToolStripSeparator());

                            AddConnectionToDropDown("Add new...");
                            AddConnectionToDropDown("TLog replay...");
                        });
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Crashed at usb plug-unplug moment",e);
            }
        }

        /// <summary>
        /// Clicking an entry only sets the drop-down text. BTN_Connect_Click reads that text to
        /// choose between auto-scan, a new config, a log replay, a saved config or a serial port.
        /// </summary>
        private void AddConnectionToDropDown(string text,Bitmap image = null, bool enabled = true)
        {
            CMB_ConnectionDropDown.DropDownItems.Add(
                new ToolStripDropDownButton(
                    text,
                    image,
                    (sender, e) =>
                    {
                        // Simple item selection.
                        CMB_ConnectionDropDown.Text = ((ToolStripDropDownButton)sender).Text;
                    }
                )
                {
                    ShowDropDownArrow = false,
                    ImageAlign = ContentAlignment.MiddleLeft,
                    TextImageRelation = TextImageRelation.ImageBeforeText,
                    Enabled = enabled,
                    Height = 30,
                }
            );
        }

        // Destroys connection device manager thread.
        // This function is being called in FormClosing method
        private void StopDeviceManager()
        {
            // Clears the flag only. The thread ends at its next loop check, after at most one more
            // pass and sleep.
            deviceManagerThreadRun = false;
        }

        #endregion

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Current tooltip start from outside of the application
            Point cursorPos = System.Windows.Forms.Cursor.Position;
            Point clientPos = PointToClient(cursorPos);

            Control childControl = GetChildAtPoint(clientPos);
        }

        #region Connection events

        // Hook for docking panels to events
        private void HookEvents()
        {
            // The View menu checks follow docking changes made by any code path, not only menu
            // clicks.
            DockPanel.ContentAdded += (sender, e) =>
            {
                BuildWindowMenu();
            };

            DockPanel.ContentRemoved += (sender, e) =>
            {
                BuildWindowMenu();
            };

            // Network status: Dont hook if no internet, but set flag accordingly
            isNetworkAvailable = GetIsNetworkAvailable();
            // Every address change reruns the ping test and switches the map cache mode.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            // Start a new thread to implement device connection management actions.
            StartDeviceManager();

            // KeyPreview lets the form's KeyDown handlers, including escapeToCancel_KeyDown, see
            // keys before the focused child does.
            KeyPreview = true;
        }

        /// <summary>
        /// Pings each host from the comma-separated setting, or the built-in list, with a 1 s
        /// timeout until one answers. The remaining hosts are skipped after a success. Any
        /// exception, such as a name that cannot be resolved, returns false for the whole check.
        /// </summary>
        private bool GetIsNetworkAvailable()
        {
            try
            {
                bool networkStatus = false;
                using (Ping ping = new Ping())
                {
                    byte[] buffer = new byte[32];
                    PingOptions pingOptions = new PingOptions();
                    // the hosts asked come from the setting "NetworkCheckHosts" where it is set
                    foreach (string host in (Settings.Instance["NetworkCheckHosts"] ?? "google.com,youtube.com,8.8.8.8").Split(','))
                        if (!networkStatus && ping.Send(host, 1000, buffer, pingOptions).Status == IPStatus.Success)
                            networkStatus = true;
                }
                return networkStatus;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
            // NetworkAddressChanged is raised off the UI thread, which is why ToggleMapCacheMode
            // posts its icon changes.
            isNetworkAvailable = GetIsNetworkAvailable();
            ToggleMapCacheMode();
        }

        // Switches map access mode and network status icon by network availability.
        protected void ToggleMapCacheMode()
        {
            // Online means ServerAndCache, plus a map reload once the map exists. Offline means
            // ServerOnly for a file-system provider and CacheOnly for any other.
            if (isNetworkAvailable)
            {
                GMaps.Instance.Mode = GMap.NET.AccessMode.ServerAndCache;
                if (_dockMap.IsHandleCreated)
                    _dockMap.MainMap.ReloadMap();
                try
                {
                    if (this.Created)
                    {
                        this.BeginInvoke((MethodInvoker)delegate ()
                        {
                            BTN_NetworkStatus.Image = Resources.online;
                            BTN_NetworkStatus.ToolTipText = "Online";
                        });
                    }
                    else
                    {
                        // Before the form's handle exists, the icon is set directly, since posting
                        // is not possible yet.
                        BTN_NetworkStatus.Image = Resources.online;
                        BTN_NetworkStatus.ToolTipText = "Online";
                    }
                }
                catch
                {
                    log.Warning("Crashed on networkstatus icons switch");
                }
            }
            else
            {
                if (_dockMap.MainMap.MapProvider is FileSystemMapProvider)
                    GMaps.Instance.Mode = GMap.NET.AccessMode.ServerOnly;
                else
                    GMaps.Instance.Mode = GMap.NET.AccessMode.CacheOnly;
                try
                {
                    if (this.Created)
                    {
                        this.BeginInvoke((MethodInvoker)delegate ()
                        {
                            BTN_NetworkStatus.Image = Resources.offline;
                            BTN_NetworkStatus.ToolTipText = "Offline";
                        });
                    }
                    else
                    {
                        BTN_NetworkStatus.Image = Resources.offline;
                        BTN_NetworkStatus.ToolTipText = "Offline";
                    }
                }
                catch
                {
                    log.Warning("Crashed on networkstatus icons switch");
                }
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // F11 toggles fullscreen and still passes the key on to normal processing.
            if (keyData == Keys.F11)
            {
                ToggleFullScreen();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // Background worker of the connection progress dialog.
        private void doConnectWorker(IProgressReporterDialog progress_sender)
        {
            // Runs as the progress dialog's DoWork. The arguments are [type, target, baud, name],
            // and exactly four are required; each early exit pauses 2 s so the user can read the
            // status.
            var reporter = progress_sender as ConnectionProgressReporterDialog;
            
            if (reporter == null)
                return;

            String connectionName = "main";
            string connectionType = string.Empty;
            // Null Arguments leaves the type empty, which the next check rejects.
            if (reporter.doWorkArgs.Arguments != null)
                if (reporter.doWorkArgs.Arguments.Length == 4)
                {
                    connectionType = reporter.doWorkArgs.Arguments[0];
                    connectionName = reporter.doWorkArgs.Arguments[3];
                }
                else
                {
                    reporter.UpdateStatus("Connection failure.");
                    reporter.UpdateStatusList("Arguments in connection setting are wrong.", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                    Thread.Sleep(2000);
                    return;
                }
            if (string.IsNullOrEmpty(connectionType))
            {
                reporter.UpdateStatus("Connection failure.");
                reporter.UpdateStatusList("Connection type argument is empty.", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }
            if (string.IsNullOrEmpty(reporter.doWorkArgs.Arguments[1]))
            {
                reporter.UpdateStatus("Connection failure.");
                reporter.UpdateStatusList("Connection target argument is empty.", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }
            List<MAVConnection> connections = null;
            string serialPort;
            string baud;
            string uavFile;
            string tLogFile;

            // An unknown type leaves connections null, which is reported as a failed creation
            // below.
            switch (connectionType)
            {
                case "SERIAL_PORT":
                    serialPort = reporter.doWorkArgs.Arguments[1];
                    baud = reporter.doWorkArgs.Arguments[2];
              
                    reporter.UpdateStatus("Connecting... " + serialPort);
                    connections = CreateConnection(reporter, serialPort, baud, connectionName);
                    break;
                case "UAV_FILE":
                    uavFile = reporter.doWorkArgs.Arguments[1];

                    reporter.UpdateStatus("Connecting... " + uavFile);
                    System.Threading.Thread.Sleep(2000);
                    connections = CreateConnection(reporter, uavFile, connectionName);
                    break;
                case "TLOG_FILE":
                    tLogFile = reporter.doWorkArgs.Arguments[1];

                    reporter.UpdateStatus("Opening TLog... " + tLogFile);
                    connections = CreateConnection(reporter, tLogFile);
                    break;
            }
            if (connections != null)
            {
                // All existing connections are removed before the new ones are added, so only one
                // set is ever managed. The first new connection becomes the active one.
                mavManager.RemoveAll();
                connections.ForEach((mc) =>
                {
                    mavManager.AddConnection(mc);
                });
                if (connections.Count > 0)
                    ActiveConnection = connections.FirstOrDefault().ConnectionName;
                reporter.UpdateStatusList("Create connection. OK", ConnectionProgressReporterDialog.ProgressStatus.OK);
                Thread.Sleep(2000);
            }
            else
            {
                reporter.UpdateStatusList("Create connection. FAILED", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }

            // MavConnection now resolves the new active name, so these checks test the connection
            // just created.
            if (MavConnection == null)
            {
                reporter.UpdateStatusList("Unable to create connection", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }
            if (!MavConnection.IsConnected)
            {
                reporter.UpdateStatusList("Unable to create connection", ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Thread.Sleep(2000);
                return;
            }
            try
            {
                // A CSV background log named by timestamp (for example "yyyy-MM-dd HH-mm-ss.csv")
                // is started in the log directory. A failure is only logged and the connection
                // continues.
                var now = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                Logger.StartBackgroundLogger(Settings.Instance.LogDir + Path.DirectorySeparatorChar + now + ".csv");
            }
            catch {
                // Just log exception but dont break connection.
                log.Info("Background logger unable to create file.");
            }
            Thread.Sleep(2000);

            // Called on the worker thread. onConnected marshals its UI changes with Invoke and
            // raises Connected on this thread.
            onConnected(EventArgs.Empty);
        }

        // Called when parameters are being updated.
        private void MAV_OnParameterReceived(object sender, MAVLinkParam param)
        {
            // Parameters arriving before stopMessageTime are ignored. UI changes from this handler
            // go through InvokeIfRequired because it may run on the connection's thread.
            if (MavConnection.stopMessageTime > DateTime.Now)
                return;
            // Converted to display units with one decimal, and a comma decimal separator becomes a
            // dot, so 18.24 shows as "18.2" in any culture. It is computed for every parameter but
            // only used by the two airspeed cases.
            string airspeedString = UnitsConverter.SpeedToDisplayUnits(param.GetValue()).ToString("0.0").Replace(",", ".");
            switch (param.Name)
            {
                case "FW_AIRSPD_MIN":
                    {
                        Translate.MessageColorManager.AddMessage("Aircraft minimum allowed airspeed is " + airspeedString + " " + UnitsConverter.GetSpeedUnits, "GCS", "", nameof(DockMessages), false);

                    }
                    break;
                case "RTL_RETURN_ALT":
                    {
                        // The return altitude is copied into the mission without unit conversion.
                        Mission.ReturnAltitude = (float)param.GetValue();

                    }
                    break;
                case "FW_AIRSPD_TRIM":
                    {
                        Translate.MessageColorManager.AddMessage("Aircraft cruise airspeed is " + airspeedString + " " + UnitsConverter.GetSpeedUnits, "GCS", "", nameof(DockMessages), false);
                    }
                    break;
                case "BAT_CAPACITY":
                    {
                        int capacity = (int)param.GetValue();
                        Translate.MessageColorManager.AddMessage($"Aircraft battery capacity: {capacity}mAh", "GCS", "", nameof(DockMessages), false);
                    }
                    break;
                case "BAT_N_CELLS":
                    {
                        int cells = (int)param.GetValue();
                        Translate.MessageColorManager.AddMessage($"Aircraft battery cells: {cells}", "GCS", "", nameof(DockMessages), false);
                    }
                    break;
                case "LND_FLIGHT_COUNT":
                    {
                        int flights = (int)param.GetValue();
                        Translate.MessageColorManager.AddMessage($"Aircraft total flights: {flights} times.", "GCS", "", nameof(DockMessages), false);
                    }
                    break;
                case "SDLOG_CRYPTO":
                    {
                        int sdLogCrypto = (int)param.GetValue();
                        Translate.MessageColorManager.AddMessage(String.Format("Log Encryption: {0}", sdLogCrypto), "GCS", "", nameof(DockMessages), false);

                        // The check mark moves to the reported value; values other than 0, 1 and 2
                        // leave every item unchecked.
                        InvokeIfRequired(this, ()  => {
                            NoLogEncryptionToolStripMenuItem.Text = "No Log Encryption";
                            LogEncryption1ToolStripMenuItem.Text = "Log Encryption 1";
                            LogEncryption2ToolStripMenuItem.Text = "Log Encryption 2";
                            //Highlight current selected value.
                            if (sdLogCrypto == 0)
                                NoLogEncryptionToolStripMenuItem.Text = "✅ No Log Encryption";
                            else if (sdLogCrypto == 1)
                                LogEncryption1ToolStripMenuItem.Text = "✅ Log Encryption 1";
                            else if (sdLogCrypto == 2)
                                LogEncryption2ToolStripMenuItem.Text = "✅ Log Encryption 2";
                        });
                        break;
                    }
                case "MNT_POWER_ON":
                    {
                        // Stores the reported state for Fan_switch and relabels the menu item with
                        // the opposite action.
                        FanStatus = (int)param.GetValue();
                        if(FanStatus == 0)
                            Translate.MessageColorManager.AddMessage("Fan switched OFF", "GCS", "", nameof(DockMessages), false);
                        else
                            Translate.MessageColorManager.AddMessage("Fan switched ON", "GCS", "", nameof(DockMessages), false);
                        InvokeIfRequired(this, () => {
                            if (FanStatus == 0)
                                switchFanToolStripMenuItem.Text = "Switch Fan On";
                            else
                                switchFanToolStripMenuItem.Text = "Switch Fan Off";
                        });
                        break;
                    }
            }
        }


        /// <summary>
        /// Invoke is synchronous, so a caller on another thread waits until the UI thread has run
        /// the action.
        /// </summary>
        public static void InvokeIfRequired(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                // Required when accessing UI element on a thread that doesn't 'own' it
                control.Invoke(new MethodInvoker(action));
            }
            else
            {
                // No marshalling required
                action.Invoke();
            }
        }

        // Connection event triggers this function when connection is up
        protected virtual void onConnected(EventArgs e)
        {
            // Is triggering for UI changes which require the window thread

            this.Invoke((MethodInvoker)delegate {
                BTN_Connect.Text = "Disconnect";
                this.Text = MainFormTitle +" "+ getAppVersion() + " "+ CMB_ConnectionDropDown.Text;
            });


            // Raised after the UI update, on the calling thread.
            if (Connected != null)
                Connected(this, e);
        }

        // Connection event triggers this function when connection is down
        protected virtual void onDisconnected(EventArgs e)
        {
            // Is triggering for UI changes which require the window thread
            this.Invoke((MethodInvoker)delegate {
                BTN_Connect.Text = "Connect";
                this.Text = MainFormTitle +" "+ getAppVersion();
            });

            if (Disconnected != null)
                Disconnected(this, e);
        }
        #endregion connection events

        #region Maps
        private void googleHybridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each provider switch first sets the access mode from the last network check, as the
            // Bing handler does.
            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = GoogleHybridMapProvider.Instance;
        }

        private void hybridTerrainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = GoogleTerrainMapProvider.Instance;
        }

        private void openStreetMapToolStripMenuItem_Click(object sender, EventArgs e)
        {

            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = OpenStreetMapProvider.Instance;
        }

        /// <summary>
        /// The mode and provider are saved, the disk and memory caches are cleared while in
        /// ServerOnly mode, and the map is set to EmptyProvider for 100 ms. Then the original mode
        /// and provider are restored, which reloads the tiles. A failure shows a read-only error,
        /// and the restore still runs.
        /// </summary>
        private void cleanMapCacheToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Take a note of the current online/offline state and map.
            GMap.NET.AccessMode accessMode = GMaps.Instance.Mode;
            GMap.NET.MapProviders.GMapProvider mapProvider = _dockMap.MainMap.MapProvider;

            try
            {
                // Force server only access while the cache is cleaned
                GMaps.Instance.Mode = GMap.NET.AccessMode.ServerOnly;

                // Force cache clean
                GMaps.Instance.PrimaryCache.CleanCache();
                GMaps.Instance.MemoryCache.Clear();

                // Force cache reload by clearing source
                _dockMap.MainMap.MapProvider = EmptyProvider.Instance;

                System.Threading.Thread.Sleep(100);

            }
            catch
            {
                DarkUI.Forms.DarkMessageBox.ShowError("Unable to delete cache folder. Folder is read-only.", "Write protection error.", DarkUI.Forms.DarkDialogButton.Ok);
            }

            // Restore the current online/offline state and map.
            GMaps.Instance.Mode = accessMode;
            _dockMap.MainMap.MapProvider = mapProvider;

            // Restore cache directory - to set back to default location
            _dockMap.MainMap.CacheLocation = Settings.GetMapCacheDirectory();

        }
        /// <summary>
        /// Opens dialog window for a user to enter map coordinates.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void navigateToToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The text entered is passed unchanged to the map's keyword search; cancelling does
            // nothing.
            var keywords = new ValueInputDialog("Navigate To","");
            if(keywords.Result == DialogResult.OK)
            {
                _dockMap.MainMap.SetPositionByKeywords(keywords.Value);
            }
        }
        
        public void BTN_Cancel_Click(object sender, EventArgs e)
        {
            // Cancels a sync; the upload and download handlers also call this when the user agrees
            // to stop a running sync.
            Mission.DoCancel();
        }
        public async void BTN_Download_Click(object sender, EventArgs e)
        {
            // A missing connection and a disconnected one show the same message.
            if (MavConnection == null)
            {
                DarkUI.Forms.DarkMessageBox.ShowInformation("Please check your connection", "Communication error", DarkUI.Forms.DarkDialogButton.Ok);
                return;
            }
            if (!IsConnected)
            {
                DarkUI.Forms.DarkMessageBox.ShowInformation("Please check your connection", "Communication error", DarkUI.Forms.DarkDialogButton.Ok);
                return;
            }
            if (Mission == null)
                return;
            try
            {
                // Check for ongoing upload.
                if (Mission.SyncInProgress)
                {
                    if (DarkUI.Forms.DarkMessageBox.ShowWarning("Mission uploading in progress, cancel?", "Warning", DarkUI.Forms.DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        Mission.DoCancel();
                        Mission.SyncInProgress = false;
                    }
                    else
                        return;
                }
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, nameof(MainProgressBar.Visible), true);
                // The download runs on a pool thread and the progress bar is hidden from there in
                // a thread-safe way. A successful download clears IsDirty, so the upload warning
                // stops blinking.
                await Task.Run(() =>
                {
                    bool isSuccess = Mission.DownloadWPS(MainProgressBar);

                    ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, nameof(MainProgressBar.Visible), false);

                    Mission.IsDirty = !isSuccess;
                });
            }
            catch (Exception ex)
            {
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, nameof(MainProgressBar.Visible), false);
                Mission.IsDirty = true;
                log.Error("BTN_Download click action fails.", ex);
            }

            // Runs after the await even when the download failed, whenever the mission already has
            // waypoints.
            if(Mission.WaypointCount > 0)
            {
                try {
                    if (_dockMap.IsHandleCreated)
                    {
                        _dockMap.BeginInvoke((MethodInvoker)delegate ()
                        {
                            _dockMap.GDMap.MapControl.ZoomAndCenterMarkers("objects");
                        });
                    }
                }
                catch(Exception ex)
                {
                    log.Error("Zoom and center markers failed at btn_docnload_click method.", ex);
                }
            }
        }

        /// <summary>
        /// Uploading is refused without a message while the vehicle is armed in MISSION mode.
        /// </summary>
        public async void BTN_Upload_Click(object sender, EventArgs e)
        {
            if (!IsConnected)
            {
                DarkUI.Forms.DarkMessageBox.ShowInformation("Please check your connection", "Communication error", DarkUI.Forms.DarkDialogButton.Ok);
                return;
            }
            // Stop uploading if UAV is armed and flying in MISSION mode
            if (MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION") && MavConnection.CurrentState.IsVehicleArmed)
                return;
            try
            {
                // Check for ongoing upload.
                if (Mission.SyncInProgress)
                {
                    if (DarkUI.Forms.DarkMessageBox.ShowWarning("Mission uploading in progress, cancel?", "Warning", DarkUI.Forms.DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        Mission.DoCancel();
                        Mission.SyncInProgress = false;
                    }
                    else
                        return;
                }
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, nameof(MainProgressBar.Visible), true);
                // Same pattern as the download: a failed upload leaves the mission dirty, so the
                // warning keeps blinking.
                await Task.Run(() =>
                {
                    bool isSuccess = Mission.UploadWPS(MainProgressBar);

                    ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, nameof(MainProgressBar.Visible), false);

                    Mission.IsDirty = !isSuccess;
                });
            }
            catch (Exception ex)
            {
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainProgressBar, nameof(MainProgressBar.Visible), false);
                Mission.IsDirty = true;
                log.Error("BTN_Upload click action fails.", ex);
            }
        }
        #endregion maps
        #region File Menu
        private void loadMissionFromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fd = new OpenFileDialog())
            {
                fd.Filter = "Mission File|*.plan";
                // Cancelling the dialog leaves FileName empty, so nothing loads. The zoom and
                // IsDirty below run either way.
                fd.ShowDialog();
                var file = fd.FileName;

                if (File.Exists(file))
                {
                    Mission.LoadFromFile(file);
                    Text = MainFormTitle + " " + getAppVersion() + "  [" + Mission.MissionFilename + "]";
                }
            }
            _dockMap.GDMap.MapControl.ZoomAndCenterMarkers("objects");
            Mission.IsDirty = true;
        }

        /// <summary>
        /// Imports only the geofence from a plan file into the current mission and marks the
        /// mission dirty, including when the dialog is cancelled.
        /// </summary>
        private void importGeofenceFromPlanFile(object sender, EventArgs e)
        {
            using (OpenFileDialog fd = new OpenFileDialog())
            {
                fd.Filter = "Mission File|*.plan";
                fd.ShowDialog();
                var file = fd.FileName;

                if (File.Exists(file))
                {
                    Mission.ImportGeofenceFromFile(file);
                }
            }
            _dockMap.GDMap.MapControl.ZoomAndCenterMarkers("objects");
            Mission.IsDirty = true;
        }
        private void exportMissionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog fd = new SaveFileDialog())
            {
                fd.Filter = "CSV File|*.csv";
                fd.DefaultExt = ".csv";
                fd.FileName = "export";
                DialogResult result = fd.ShowDialog();
                if (result != DialogResult.OK)
                    return;
                // Writes only when the user confirms; the default name is "export.csv".
                Mission.SaveToFile_CSV(fd.FileName);
            }
        }
        private void saveMissionToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog fd = new SaveFileDialog())
            {
                fd.Filter = "Mission File|*.plan";
                fd.DefaultExt = ".plan";
                // Suggests the current mission's file name, or a timestamped
                // "mission_yyyy-MM-dd_HHmmss".
                fd.FileName = Mission.MissionFilename.Length > 0 ? Mission.MissionFilename : "mission_" + DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd_HHmmss");

                DialogResult result = fd.ShowDialog();

                if (result != DialogResult.OK)
                    return;
                Mission.SaveToFile(fd.FileName);
                Text = MainFormTitle + " " + getAppVersion() + "  [" + Mission.MissionFilename + "]";
            }
        }
        #endregion file menu

        #region Window Menu
        
        // Toggles tool window in the dockpanel

        private void ToggleToolWindow(DarkToolWindow toolWindow)
        {
            // A window that belongs to no panel is added, one that is docked is removed.
            if (toolWindow.DockPanel == null)
                DockPanel.AddContent(toolWindow);
            else
                DockPanel.RemoveContent(toolWindow);
        }

        // Add tools to the window menu
        private void InitWindowMenu()
        {
            // The map and windows without a DockText get no item. Each click toggles its window
            // and re-checks the item from the panel.
            Menu_View.DropDownItems.Clear();

            foreach (DarkDockContent tool in _toolWindows)
            {
                if (tool is DockMap)
                    continue;

                if (tool.DockText == null)
                {
                    continue;
                }

                if (tool.DockText.Length == 0)
                {
                    continue;
                }
                ToolStripMenuItem item = new ToolStripMenuItem(tool.DockText)
                {
                    Name = tool.Name
                };
                item.Checked = DockPanel.ContainsContent(tool);
                item.Click += (object sender, EventArgs e) => {
                    ToggleToolWindow(tool as DarkToolWindow);
                    ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;
                    clickedItem.Checked = DockPanel.Contains(tool);
                };
                Menu_View.DropDownItems.Add(item);
            }
        }

        // Build window menu options for widgets (panels)
        private void BuildWindowMenu()
        {
            // Items are matched to windows by DockText, so two windows with the same title would
            // share one check state.
            foreach (ToolStripMenuItem item in Menu_View.DropDownItems)
            {
                DarkDockContent tool = _toolWindows.Find(x => x.DockText == item.Text);
                item.Checked = DockPanel.ContainsContent(tool);
            }
        }
        #endregion window menu
        #region Flight Menu

        // Left Side
        private void planNewMissionToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            createNewMission();
        }

        /// <summary>
        /// Refused while armed unless in LOITER. Asks before discarding waypoints. Returns true
        /// only when the mission was cleared, which the loiter wizard relies on.
        /// </summary>
        private bool createNewMission()
        {
            if (MavConnection != null)
            {
                if (MavConnection.CurrentState.IsVehicleArmed && !MavConnection.CurrentState.VehicleFlightMode.Equals("LOITER"))
                {
                    DarkMessageBox.ShowWarning("Not in loiter mode! Mission can't be cleared now.", "Warning", DarkDialogButton.Ok);
                    return false;
                }
            }
            if (Mission.WaypointCount > 0)
            {
                if (DarkUI.Forms.DarkMessageBox.ShowWarning("This action will create a new empty mission. \nContinue?", "Create new mission.", DarkUI.Forms.DarkDialogButton.YesNo) == DialogResult.No)
                    return false;
            }
            Mission.ClearMission(false);
            Text = MainFormTitle + " " + getAppVersion();
            return true;
        }

        private MissionWizard _missionWizard; //this connects the wizard to the mission planner UI
        private double takeoffLand_bearing_deg;
        private double loiter_height_m;
        private bool clockwiseTurn;
        private PointLatLng homePosition;

        /// <summary>
        /// Defaults are 100 m and 0°. With a connected vehicle and valid GPS, its position and yaw
        /// become the home point and bearing. Otherwise the user clicks the landing spot on the
        /// map, and Escape cancels.
        /// </summary>
        private void simpleLoiterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!createNewMission())
                return;
            loiter_height_m = 100.0;
            takeoffLand_bearing_deg = 0.0;
            _missionWizard = new MissionWizard(_dockMap, Mission);
            if (MavConnection != null && MavConnection.IsConnected
                && MavConnection.CurrentState.GpsRawInt.IsValid)
            {
                homePosition = MavConnection.CurrentState.VehiclePositionAlt;
                takeoffLand_bearing_deg = MavConnection.CurrentState.VehicleYaw;
                simpleLoiterWizard_proceed();
            }
            else
            {
                _dockMap.MainMap.ShowWarningOverlay = true;
                _dockMap.MainMap.CleanWarningMessages();
                _dockMap.MainMap.PushWarningMessage("choose the landing location on the map");
                _dockMap.MainMap.Cursor = Cursors.Cross;
                _dockMap.MainMap.MouseDown += Mission_Wizard_MouseDown;
                MainView.GetInstance().KeyDown += escapeToCancel_KeyDown;
            }
        }

        private void Mission_Wizard_MouseDown(object sender, MouseEventArgs e)
        {
            // Both handlers are detached first, so only one click is taken and Escape no longer
            // applies.
            _dockMap.MainMap.MouseDown -= Mission_Wizard_MouseDown;
            GetInstance().KeyDown -= escapeToCancel_KeyDown;
            _dockMap.MainMap.Cursor = Cursors.Arrow;
            homePosition = _dockMap.GDMap.MapControl.FromLocalToLatLng(e.X, e.Y);
            _dockMap.MainMap.CleanWarningMessages();
            simpleLoiterWizard_proceed();
        }

        private void escapeToCancel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                _dockMap.MainMap.MouseDown -= Mission_Wizard_MouseDown;
                GetInstance().KeyDown -= escapeToCancel_KeyDown;
                _dockMap.MainMap.Cursor = Cursors.Arrow;
                _dockMap.MainMap.CleanWarningMessages();
            }
        }


        private void simpleLoiterWizard_proceed()
        {
            // Bearing (range -360 to 360, prefilled with the rounded yaw), then turn direction,
            // then altitude (35 to 110 m, default 100). Any cancel stops without creating
            // waypoints; text that fails to parse becomes 0.
            ValueInputDialog bearingInput = new ValueInputDialog("Enter the takeoff bearing in degrees: [-360:360]",
                string.Format("{0}", Math.Round(takeoffLand_bearing_deg)), -360, 360, true, true, "Confirm","Cancel");

            if (bearingInput.Result == DialogResult.OK)
            {
                Double.TryParse(bearingInput.Value, out takeoffLand_bearing_deg);
                DirectionInputDialog direction = new DirectionInputDialog();
                if (direction.Result == DialogResult.OK)
                {
                    clockwiseTurn = direction.Value;
                    ValueInputDialog heightInput = new ValueInputDialog("altitude of the loiter [m]", "100", 35, 110, true, false, "Confirm","Cancel");
                    if (heightInput.Result == DialogResult.OK)
                    {
                        Double.TryParse(heightInput.Value, out loiter_height_m);
                        _missionWizard.DoMissionWizardLoiterTemplate1(
                            homePosition, takeoffLand_bearing_deg, loiter_height_m, clockwiseTurn);
                    }
                }
            }
        }

        public void InitUI(bool mode_dark = true)
        {
            // The title holds the version and adds " imperial units" whenever the units are not
            // metric.
            Text = MainFormTitle + " " + getAppVersion();
            if(UnitsConverter.GetUnitsType != UNITS_TYPE.METRIC)
                Text = Text + " imperial units";
            log.Info(String.Format("GCS Application version {0} started at {1}",Text,DateTime.Now));
            // Startup UI default size, size + position
            try
            {
                // The saved size is used when present, otherwise 1024x768.
                if (Settings.Instance["MainWidth"] != null)
                    Width = Settings.Instance.GetInt32("MainWidth");
                else
                    Width = 1024;

                if (Settings.Instance["MainHeight"] != null)
                    Height = Settings.Instance.GetInt32("MainHeight");
                else
                    Height = 768;
                // Show window centered if there is no window config
                if (Settings.Instance["MainLocX"] != null && Settings.Instance["MainLocY"] != null)
                {
                    // A maximized window's saved location is offset outward, so the point is
                    // pulled 8 pixels back toward the origin before the screen test: saved (-8,-8)
                    // is tested as (0,0), and (1912,100) as (1904,92).
                    var margin = 0;

                    if (Settings.Instance["WindowState"].Contains("Maximized"))
                        margin = 8;

                    int x = Settings.Instance.GetInt32("MainLocX");
                    int y = Settings.Instance.GetInt32("MainLocY");

                    // The saved location is applied only when it lies on a connected screen;
                    // otherwise the default start position stays.
                    foreach (var screen in Screen.AllScreens)
                    {
                        if (screen.Bounds.Contains(new Point(x - Math.Sign(x) * margin, y - Math.Sign(y) * margin)))
                        {
                            StartPosition = FormStartPosition.Manual;
                            Location = new Point(x, y);
                            break;
                        }
                    }
                }

                if (Settings.Instance["WindowState"] != null)
                {
                    if (Settings.Instance["WindowState"].Contains("Maximized"))
                        WindowState = FormWindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                log.Error("GCS crashed at InitUI",ex);
            }
            // Default map center and zoom - set before switching tabs so that home point will be located in the middle of map
            try
            {
                if (Settings.Instance["maplast_lat"] != null && Settings.Instance["maplast_lng"] != null)
                {
                    // The last map position, or a fixed default position when none was saved.
                    _dockMap.MainMap.Position = new PointLatLng(Settings.Instance.GetDouble("maplast_lat"), Settings.Instance.GetDouble("maplast_lng"));
                }
                else
                    _dockMap.MainMap.Position = new PointLatLng(51.0526914623712, 10.3271484375);
            }
            catch { }

            // The saved zoom, or 7 by default.
            if (Settings.Instance["maplast_zoom"] != null)
                _dockMap.MainMap.Zoom = Settings.Instance.GetFloat("maplast_zoom");
            else
                _dockMap.MainMap.Zoom = 7;


            if (Settings.Instance["PortName"] != "")
                CMB_ConnectionDropDown.Text = Settings.Instance["PortName"];
            else
                CMB_ConnectionDropDown.Text = "AUTO";

            if(Settings.Instance["TelemetryWarningTimeout"] != null)
                TelemetryWarningTimeout = int.Parse(Settings.Instance["TelemetryWarningTimeout"]);

            // The form starts with the Night scheme, which matches isDayMode's initial true in the
            // mapping ToggleColorTheme uses.
            var ct = new ColorTheme();
            ct.Theme = ColorTheme.ColorScheme.Night;
            ct.ApplyTheme(Controls);
            foreach (DarkDockContent toolWindow in _toolWindows)
                ct.ApplyTheme(toolWindow.Controls);

            // Defaults the ULog keys folder to "ULogs" and creates it under the user data folder.
            if (Settings.Instance["uLogKeysDir"] == null)
                Settings.Instance["uLogKeysDir"] = "ULogs";
            var uLogKeysDir = Path.Combine(Settings.GetUserDataDirectory(), Settings.Instance["uLogKeysDir"]);
            Directory.CreateDirectory(uLogKeysDir);
        }

        public void ChangeLanguage(CultureInfo info)
        {

            // The UI culture changes, and is saved, only when it differs from the current one. The
            // resources below are reapplied to all controls and tool windows every time.
            if (info != null && !Thread.CurrentThread.CurrentUICulture.Equals(info))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = info;
                Settings.Instance["Language"] = info.Name;
            }
            ResourceManager = new ComponentResourceManager(typeof(MainView));

            foreach (Control ctl in Controls)
            {
                ComponentResourceManagerEx.ApplyResource(ResourceManager, ctl);
            }
            foreach (DarkDockContent toolWindow in _toolWindows)
            {
                ComponentResourceManagerEx.ApplyResource(ResourceManager, toolWindow);
            }
        }

        private void MainView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Asks before closing only while connected, not restarting, and with telemetry younger
            // than 3 s. Declining cancels the close before anything is stopped.
            if (MavConnection != null)
                if (MavConnection.IsConnected && !this.isReloadRequested && MavConnection.CurrentState.telemetryLostSeconds < 3.0F)
                {
                    // Connected state. Cancel exit? 
                    if (DarkUI.Forms.DarkMessageBox.ShowWarning("UAV is still connected. Exit GCS anyway?", "Exit GCS?", DarkUI.Forms.DarkDialogButton.YesNo) == DialogResult.No)
                    {
                        // User cancels closing window.
                        e.Cancel = true;
                        return;
                    }
                }

            // Stopped only once the close goes ahead, so a cancelled close keeps them running.
            try
            {
                Logger.StopBackgroundLogger();
            }
            catch { }

            // Stops the srtm queue and waits 500 ms before the timer and device manager are
            // stopped.
            srtm.StopRunner(); //shutdown srtm queue
            System.Threading.Thread.Sleep(500);


            StopObserverTimer();

            // Stop to collect devices
            StopDeviceManager();

            // Save Dock panel layout.
            String appDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String torsaFenRootFolder = appDataLocation + Path.DirectorySeparatorChar + "torsaFen" + Path.DirectorySeparatorChar;

            String fileName = Path.Combine(torsaFenRootFolder, "dockpanel.config");
            // The layout is saved on every close; RestoreDockLayout loads it first at the next
            // start.
            SerializeDockPanel(fileName);

            // Clean current error log if there are no errors.
            try
            {
                // The error log is cleared only when no errors were recorded this session.
                if (log.GetErrorCount() == 0)
                    log.ClearLog();
            }
            catch { }
            // Map cache engine settings.
            GMaps.Instance.CacheOnIdleRead = false;
            GMaps.Instance.BoostCacheEngine = true;

            // Save last map state
            Settings.Instance["MainHeight"] = this.Height.ToString();
            Settings.Instance["MainWidth"] = this.Width.ToString();
            Settings.Instance["WindowState"] = this.WindowState.ToString();
            Settings.Instance["MainLocX"] = this.Location.X.ToString();
            Settings.Instance["MainLocY"] = this.Location.Y.ToString();
            Settings.Instance["maplast_zoom"] = _dockMap.MainMap.Zoom.ToString();
            Settings.Instance["maplast_lat"] = _dockMap.MainMap.Position.Lat.ToString();
            Settings.Instance["maplast_lng"] = _dockMap.MainMap.Position.Lng.ToString();
            Settings.Instance["MapProvider"] = _dockMap.MainMap.MapProvider.GetType().ToString();
            Settings.Instance["PortName"] = CMB_ConnectionDropDown.Text;
            // Saved as "Light" when isDayMode is false; the constructor then toggles once to
            // restore it.
            Settings.Instance["ColorTheme"] = !isDayMode ? "Light" : "Dark";
            // A timeout of zero or less is saved as 3.
            if (TelemetryWarningTimeout > 0)
                Settings.Instance["TelemetryWarningTimeout"] = TelemetryWarningTimeout.ToString();
            else
                Settings.Instance["TelemetryWarningTimeout"] = "3";

            Settings.Instance["Units"] = Enum.GetName(typeof(UNITS_TYPE), UnitsConverter.GetUnitsType);
            Settings.Instance.Save();
        }

        private void MainView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Exits the whole message loop, which closes any other open windows too.
            Application.Exit();
        }

        private void SilentConnectAction(ConnectionConfig config)
        {
            // The drop-down text becomes the config name, so BTN_Connect_Click finds it in Configs
            // and connects it as a UAV_FILE.
            ConnectionConfigs.GetInstance().Configs.Add(config);
            // Posted: inside HandleCreated the child windows do not exist yet, and under Mono their
            // InvokeRequired is false, so the connection threads would use them from their own threads.
            HandleCreated += (s,e)=> {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    CMB_ConnectionDropDown.Text = config.Name;
                    BTN_Connect.PerformClick();
                });
            };
        }

        private void SilentConnectAction(String serialPort)
        {
            // The port must exist now, before the form is shown. The later click falls through to
            // the serial branch at 57600 baud, unless a saved config has the same name.
            List<String> serialPorts = new List<string>(Helpers.GetPortNames());
            if (!serialPorts.Contains(serialPort))
            {
                DarkUI.Forms.DarkMessageBox.ShowError("Serial port " + serialPort + " not found in system.","Communication error", DarkUI.Forms.DarkDialogButton.Ok);                    
                return;
            }
            // Posted, as above.
            HandleCreated += (s,e)=> {
                BeginInvoke((MethodInvoker)delegate ()
                {
                    CMB_ConnectionDropDown.Text = serialPort;
                    BTN_Connect.PerformClick();
                });
            };
        }

        private void BTN_Connect_Click(object sender, EventArgs e)
        {
            // handle connection state buttonstate events - if the button says "Connect" then invoke connect, else disconnect
            if (IsConnected)
            {
                doDisconnect();
            }
            else
            {
                string portName = CMB_ConnectionDropDown.Text;
                string[] connectionArgs = new string[4];
                // AUTO scans serial ports; no port found aborts. The detected baud rate is used,
                // and the drop-down shows the found port.
                if (portName.Equals("AUTO"))
                {
                    SerialScan.Scan(false);
                    if (SerialScan.portName == null)
                        return;
                    if (SerialScan.portName.Length > 0)
                        portName = SerialScan.portName;
                    else
                        return;
                    connectionArgs = new string[] { "SERIAL_PORT", portName, SerialScan.portBaudrate.ToString(), "main" };
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        CMB_ConnectionDropDown.Text = portName;
                    });
                }
                else if (portName.Equals("Add new..."))
                {
                    // A cancelled dialog returns an empty name, which doConnectWorker rejects as
                    // an empty target.
                    string configName = ConfigureNewConnection();
                    connectionArgs = new string[] { "UAV_FILE", configName, string.Empty, "main" };
                }
                else if (portName.Equals("TLog replay..."))
                {
                    // A cancelled file dialog leaves connectionArgs as four nulls, which the
                    // worker rejects as an empty type.
                    using (OpenFileDialog fd = new OpenFileDialog())
                    {
                        fd.Filter = "tLog file |*.tlog";
                        fd.InitialDirectory = Settings.Instance.LogDir;
                        fd.ShowDialog();
                        var file = fd.FileName;
                        if (File.Exists(file))
                            connectionArgs = new string[] { "TLOG_FILE", file, string.Empty, "main" };
                    }
                }
                else
                {
                    // Any other text connects as a saved config when one has that name, otherwise
                    // as a serial port at 57600 baud.
                    bool isConfigured = false;
                    try
                    {
                        ConnectionConfig existing = ConnectionConfigs.GetInstance().Configs.First(x => x.Name.Equals(portName));
                        isConfigured = true;
                    }
                    catch { }
                    if (isConfigured)
                        connectionArgs = new string[] { "UAV_FILE", portName, string.Empty, "main" };
                    else
                        connectionArgs = new string[] { "SERIAL_PORT", portName, "57600", "main" };
                }

                ConnectionConfig config = ConnectionConfigs.GetInstance().GetByName(portName);
                // 15 s plus 10 s per UAV in the config: three UAVs allow 45 s.
                int timeoutSeconds = 15;
                _dockMessages.MessagesBox.Clear();
                if (config.Uavs != null)
                    timeoutSeconds += config.Uavs.Count * 10;
                ConnectionProgressReporterDialog progressDialog = new ConnectionProgressReporterDialog(true)
                {
                    StartPosition = FormStartPosition.CenterParent,
                    Text = "Connecting..." + portName,
                    TimeoutSeconds = timeoutSeconds,
                    TopMost = true
                };
                // The dialog runs doConnectWorker and is disposed at the end of this block. The
                // checks after it read whatever connection the worker left active.
                using (progressDialog)
                {
                    ColorTheme colorTheme = new ColorTheme() { Theme = isDayMode ? ColorTheme.ColorScheme.Night : ColorTheme.ColorScheme.Day };
                    colorTheme.ApplyTheme(progressDialog.Controls);
                    progressDialog.doWorkArgs = new ProgressWorkerEventArgs() { Arguments = connectionArgs };
                    progressDialog.DoWork += doConnectWorker;
                    progressDialog.RunBackgroundOperation();
                }
                if (MavConnection == null)
                    return;
                // A log replay gets no parameter handler and no mission download.
                if (MavConnection.ConnectionName.ToUpper().Equals("TLOG_LOCAL"))
                    return;
                // Attached on each connect; doDisconnect detaches it.
                MavConnection.OnParameterReceived += MAV_OnParameterReceived;
                // An empty mission is downloaded from the vehicle; an existing one is marked dirty
                // so the upload warning prompts a sync.
                if (Mission.WaypointCount == 0)
                    BTN_Download_Click(this, EventArgs.Empty);
                else
                    Mission.IsDirty = true;
            }
        }
        private void doDisconnect()
        {
            // Everything runs on the UI thread. All connections are stopped, the drop-down is
            // re-enabled, the background logger is stopped, and the map shows a not-connected
            // overlay. The parameter handler is then detached and Disconnected is raised.
            if (this.IsHandleCreated)
            {
                this.Invoke((MethodInvoker)delegate () {

                    mavManager.StopAllConnections();


                    CMB_ConnectionDropDown.Enabled = true;
                    try
                    {
                        Logger.StopBackgroundLogger();
                    }
                    catch { }

                    _dockMap.GenerateFlightRoute();
                    _dockMap.MainMap.ShowWarningOverlay = true;
                    _dockMap.MainMap.CleanWarningMessages();
                    _dockMap.MainMap.PushWarningMessage("aah, Not connected");

                    MavConnection.OnParameterReceived -= MAV_OnParameterReceived;
                    onDisconnected(EventArgs.Empty);
                });
            }

        }


        #endregion connection menu
    }
}
