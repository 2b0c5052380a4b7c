/*
 * Hosts the main mission map as a docked document. It builds a GMap control, picks the tile
 * provider from settings, and lets the user choose planning tools in three modes: mission, fence
 * and rally. SetToolsMode sets the mode's default tool and shows only that mode's tools panel. The
 * mission and rally panels stay hidden while a connected vehicle is armed. Assigning SelectedTool
 * resets the button colours in the visible panels and highlights the chosen button. The
 * constructor wires map, button, menu and connection events, sets the ranges of the four
 * interactive text boxes, and starts a 5-second timer that updates the weather and the
 * ground-station marker.
 */
#pragma warning disable IDE1006 // Styles di denominazione
#pragma warning disable RCS1163 // Unused parameter.

using DarkUI.Controls;
using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.GDCommon;
using torsaFen.GDMap;
using torsaFen.GDMap.GMapMarkers;
using torsaFen.Properties;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET.WindowsForms.ToolTips;
using Localization;
using MavLinkNet;
using SpeechEngine;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Utilities;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using torsaFen.Forms;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Assigned from Geolocation.GetInstance() in InitGeolocationUpdate during construction and
        /// read on each timer tick by updateLaptopMarker, so it is null until the constructor has
        /// reached that call.
        /// </summary>
        public Geolocation geoLocation;

        /// <summary>
        /// Used as the initial text of the loiter radius box exactly as written, with no unit
        /// conversion, while that box's allowed ranges are converted to display units; 80 is also
        /// the smallest magnitude those ranges accept.
        /// </summary>
        private const int DEFAULT_LOITER_RADIUS = 80;

        private Tuple<bool, int> pickedPolygonToRedraw;

        /// <summary>
        /// Each value maps to exactly one tool button in the SelectedTool setter; TAKEOFF, GEOFENCE
        /// and RALLY double as the default tools that SetToolsMode picks for the mission, fence and
        /// rally modes.
        /// </summary>
        public enum GdPlannerTools
        {
            TAKEOFF,
            WAYPOINT,
            LOITER,
            SURVEY_GRID_PATTERN,
            LAND,
            RALLY,
            CORRIDOR_PATTERN,
            GEOFENCE,
            GEOFENCE_CIRCLE,
            POI
        };

        /// <summary>
        /// Bound to MainMap by InitializeMap in the constructor; its planeoverlay, planetrack and
        /// groundoverlay are cleared on connect and on ground-marker updates.
        /// </summary>
        public torsaFen.Maps.GMapClass GDMap = new torsaFen.Maps.GMapClass();
        /// <summary>
        /// Supplies the localized texts for the tooltips and the special-action submenu items built
        /// in the constructor.
        /// </summary>
        LanguageProvider L = new LanguageProvider(typeof(DockMap));

        #region Gui elements

        private System.ComponentModel.IContainer components = null;

        public GMapControl MainMap;
        public Panel ToolsPanel;
        public Button BTN_wp_Survey;
        public Button BTN_wp_Loiter;
        public Button BTN_wp_Land;
        public Button BTN_wp_Waypoint;
        public Button BTN_wp_Takeoff;
        public Button BTN_wp_Coridor;


        public InteractiveTextBox ITB_ChangeLoiterYaw;
        public InteractiveTextBox ITB_ChangeAltitude;
        public InteractiveTextBox ITB_ChangeAirspeed;
        public InteractiveTextBox ITB_ChangeLoiterRadius;

        public DarkContextMenu MapActionsMenu;
        private ToolStripMenuItem flyHereAndLoiterToolStripMenuItem1;
        private ToolStripMenuItem flyToWaypointDialogToolStripMenuItem;
        private ToolStripMenuItem setCameraPointToolStripMenuItem;
        private ToolStripMenuItem ShowCameraPOIList;
        private Panel WeatherPanel;
        private DarkLabel WeatherInfoString1;
        private PictureBox WeatherIcon;
        private ToolTip toolTip;

        public Button BTN_wp_NoFlyRect;
        public Button BTN_wp_POI;
        public Button BTN_ZoomIn;
        public Button BTN_ZoomOut;

        public DarkContextMenu MapPlanningToolsMenu;
        public Panel MapInfoPanel;
        public DarkLabel LBL_AMSL;
        public DarkLabel LBL_amsl;
        public DarkLabel LBL_ZOOM;
        public DarkLabel LBL_zoom;
        private ToolStripMenuItem setAltitudeOverTerrainToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem insertWaypointBeforeToolStripMenuItem;
        private ToolStripMenuItem insertWaypointAfterToolStripMenuItem;
        private ToolStripMenuItem insertPTCAfterToolStripMenuItem;
        private ToolStripMenuItem refineUavGpsPositionToolStripMenuItem;
        private ToolStripMenuItem refineUavGpsPositionToolStripMenuItem2;
        private ToolStripMenuItem setAsCurrentWaypointToolStripMenuItem;
        private DarkButton BTN_StartAutoMission;
        private DarkButton BTN_Hold;
        private DarkButton BTN_Resume;
        private DarkButton BTN_Land;
        private DarkButton BTN_Return;
        private ToolStripMenuItem insertSpecialActionWaypoint;
        #endregion

        #region Global Properties

        /// <summary>
        /// Returns current tools mode
        /// </summary>
        /// <returns></returns>
        public DockWaypointManager.ToolsMode GetToolsMode()
        {
            return _toolsMode;
        }

        /// <summary>
        /// Sets the tools mode. The correct tools panel is displayed and default tool image is selected.
        /// </summary>
        /// <remarks>
        /// You should never change the tool mode and then manually change the tools panel. This would cause them to overlap. This method should take care of everything for you.
        /// </remarks>
        /// <param name="toolsMode">New tools mode</param>
        public void SetToolsMode(DockWaypointManager.ToolsMode toolsMode)
        {
            // The default tool is only reapplied when the mode really changes, so calling this
            // with the current mode (as SetToolsModeVisibility does) keeps the user's chosen tool
            // and just refreshes panel visibility.
            if (_toolsMode != toolsMode)
            {
                // The tool is assigned before the panels below are toggled, so the setter's colour
                // reset runs over the panels that were visible under the previous mode.
                if (toolsMode == DockWaypointManager.ToolsMode.MISSION)
                    SelectedTool = GdPlannerTools.TAKEOFF;

                if (toolsMode == DockWaypointManager.ToolsMode.FENCE)
                    SelectedTool = GdPlannerTools.GEOFENCE;

                if (toolsMode == DockWaypointManager.ToolsMode.RALLY)
                    SelectedTool = GdPlannerTools.RALLY;

                _toolsMode = toolsMode;
            }

            // With no connection object the mission panel is always shown; once connected it is
            // hidden while the vehicle is armed. For example, connected and armed in MISSION mode
            // leaves all three panels hidden.
            if (toolsMode == DockWaypointManager.ToolsMode.MISSION)
            {
                if (MainView.MavConnection == null)
                    ToolsPanel.Visible = true;
                else
                    ToolsPanel.Visible = !MainView.MavConnection.CurrentState.IsVehicleArmed;

                FenceToolsPanel.Visible = false;
                RallyToolsPanel.Visible = false;
            }
            else if (toolsMode == DockWaypointManager.ToolsMode.FENCE)
            {
                // Unlike the mission and rally panels, the fence panel is shown whatever the
                // arming state.
                ToolsPanel.Visible = false;

                FenceToolsPanel.Visible = true;

                RallyToolsPanel.Visible = false;
            }
            else if (toolsMode == DockWaypointManager.ToolsMode.RALLY)
            {
                ToolsPanel.Visible = false;
                FenceToolsPanel.Visible = false;

                if (MainView.MavConnection == null)
                    RallyToolsPanel.Visible = true;
                else
                    RallyToolsPanel.Visible = !MainView.MavConnection.CurrentState.IsVehicleArmed;
            }
        }

        /// <summary>
        /// Sets map tools visibility for current mode
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetToolsModeVisibility(bool isVisible)
        {
            // Hiding writes each panel only if it is currently visible; showing goes back through
            // SetToolsMode, so only the current mode's panel returns and the arming check is
            // applied again.
            if (!isVisible)
            {
                if (ToolsPanel.Visible) ToolsPanel.Visible = false;
                if (FenceToolsPanel.Visible) FenceToolsPanel.Visible = false;
                if (RallyToolsPanel.Visible) RallyToolsPanel.Visible = false;
            }
            else
            {
                SetToolsMode(_toolsMode);
            }
        }

        /// <summary>
        /// Starts in MISSION; the constructor never calls SetToolsMode, so the first visibility
        /// comes from the designer layout plus the constructor hiding the fence and rally panels.
        /// </summary>
        private DockWaypointManager.ToolsMode _toolsMode = DockWaypointManager.ToolsMode.MISSION;


        /// <summary>
        /// Selected GP planner Tool (waypoint, loiter tool, survay, ...)
        /// </summary>
        public GdPlannerTools SelectedTool
        {
            get
            {
                return _selectedTool;
            }
            set
            {
                // Assigning the tool that is already selected does nothing, not even
                // re-highlighting. This guard is why the constructor's first TAKEOFF assignment
                // differs from the WAYPOINT field default.
                if (_selectedTool != value)
                {
                    _selectedTool = value;
                    // Every control inside a visible panel is reset to the grey background, not
                    // only tool buttons; panels that are hidden keep whatever colours they had.
                    if (ToolsPanel.Visible)
                    {
                        foreach (Control item in ToolsPanel.Controls)
                        {
                            item.BackColor = DarkUI.Config.Colors.GreyBackground;
                        }
                    }

                    if (FenceToolsPanel.Visible)
                    {
                        foreach (Control item in FenceToolsPanel.Controls)
                        {
                            item.BackColor = DarkUI.Config.Colors.GreyBackground;
                        }
                    }

                    if (RallyToolsPanel.Visible)
                    {
                        foreach (Control item in RallyToolsPanel.Controls)
                        {
                            item.BackColor = DarkUI.Config.Colors.GreyBackground;
                        }
                    }

                    Color highLight = Color.FromArgb(72, 95, 154);
                    // Every GdPlannerTools value has a case, so exactly one button gets the
                    // highlight colour, even when that button sits in a panel that is currently
                    // hidden.
                    switch (_selectedTool)
                    {
                        case GdPlannerTools.TAKEOFF:
                            BTN_wp_Takeoff.BackColor = highLight;
                            break;
                        case GdPlannerTools.WAYPOINT:
                            BTN_wp_Waypoint.BackColor = highLight;
                            break;
                        case GdPlannerTools.LOITER:
                            BTN_wp_Loiter.BackColor = highLight;
                            break;
                        case GdPlannerTools.SURVEY_GRID_PATTERN:
                            BTN_wp_Survey.BackColor = highLight;
                            break;
                        case GdPlannerTools.CORRIDOR_PATTERN:
                            BTN_wp_Coridor.BackColor = highLight;
                            break;
                        case GdPlannerTools.LAND:
                            BTN_wp_Land.BackColor = highLight;
                            break;
                        case GdPlannerTools.POI:
                            BTN_wp_POI.BackColor = highLight;
                            break;
                        case GdPlannerTools.GEOFENCE:
                            BTN_wp_NoFlyRect.BackColor = highLight;
                            break;
                        case GdPlannerTools.GEOFENCE_CIRCLE:
                            BTN_wp_NoFlyCircle.BackColor = highLight;
                            break;
                        case GdPlannerTools.RALLY:
                            BTN_wp_RallyPoint.BackColor = highLight;
                            break;
                    }
                }
            }
        }

        public Button BTN_wp_NoFlyCircle;
        public Panel FenceToolsPanel;
        public Button BTN_wp_RallyPoint;
        private Panel RallyToolsPanel;
        /// <summary>
        /// Initialised to WAYPOINT so that the constructor's assignment of TAKEOFF passes the
        /// equality guard and actually highlights the Takeoff button at startup.
        /// </summary>
        private GdPlannerTools _selectedTool = GdPlannerTools.WAYPOINT;

        /// <summary>
        /// Weather the UAV is in follow mode
        /// </summary>
        public Follow_UAV FollowUAV = Follow_UAV.NotFollow;
        #endregion


        /// <summary>
        /// Every read calls UpdateWeather first, so reading this property has a side effect and
        /// returns WF.WindSpeed as it stands after that refresh.
        /// </summary>
        public float GetWindForecast { get { UpdateWeather(); return WF.WindSpeed; } }
        WeatherForecast WF = new WeatherForecast();
        public bool DisplayDistances = false;

        public event EventHandler FollowUAV_StatusChanged;
        protected virtual void onFollowUAV_StatusChanged(EventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a NullReferenceException.
            EventHandler h = FollowUAV_StatusChanged;
            if (h != null)
            {
                h(this, e);
            }
        }

        #region Update Main Markers

        /// <summary>
        /// Starts Empty; updateLaptopMarker compares the current geolocation against it so that the
        /// ground marker is rebuilt only when the position changes.
        /// </summary>
        PointLatLng laptopMarkerPosition = PointLatLng.Empty;
        #endregion

        #region Glocale Tracking
        private string _criticalMessage = "";
        private DateTime _criticalMessageTime = DateTime.MinValue;
        private int MAX_TRACK_POINTS = 100;
        #endregion

        private PointLatLngAlt previousLocation = new PointLatLngAlt(double.NaN, double.NaN);
        private PointLatLngAlt currentLocation = new PointLatLngAlt(double.NaN, double.NaN);

        #region Docking framework

        private bool IsOnDock { get { return Parent != null; } }

        private Thread UI_UpdateThread;
        private bool UI_UpdateThreadRun = false;

        const int maxGotoHereDistance = 2000;
        #endregion

        #region Form fhandling  etc..

        // Data
        string flightModeState = "";
        int armingState = -1;
        private ToolStripMenuItem reverseMissionToolStripMenuItem;
        private ToolStripMenuItem deleteSelectedWaypointToolStripMenuItem;
        private DarkLabel LBL_mission_distance;
        private DarkLabel LBL_coordinates;
        public DarkLabel LBL_MissionDistance;
        private string _flightModeQuickControls = "";

        /// <summary>
        /// Main constructor
        /// </summary>
        public DockMap()
        {
            // Must run first: MainMap, the buttons, toolTip, the panels and the interactive text
            // boxes used below are all created here and are null before it.
            InitializeComponent();


            /* Map Provider */
            GDMap.InitializeMap(MainMap);
            MainMap.MaxZoom = 19;
            MainMap.ForceDoubleBuffer = true;

            // Google hybrid is assigned before the settings are read. A missing key, an
            // unrecognised value or an exception inside the try therefore leaves hybrid in place.
            // A match compares the stored string with the provider's full type name; for example,
            // a value equal to typeof(OpenStreetMapProvider).ToString() selects OpenStreetMap.
            MainMap.MapProvider = GoogleHybridMapProvider.Instance;
            try
            {
                if (Settings.Instance.ContainsKey("MapProvider"))
                {
                    if (Settings.Instance["MapProvider"] == typeof(GoogleHybridMapProvider).ToString())
                    {
                        MainMap.MapProvider = GoogleHybridMapProvider.Instance;
                    }
                    else if (Settings.Instance["MapProvider"] == typeof(GoogleTerrainMapProvider).ToString())
                    {
                        MainMap.MapProvider = GoogleTerrainMapProvider.Instance;
                    }
                    else if (Settings.Instance["MapProvider"] == typeof(OpenStreetMapProvider).ToString())
                    {
                        MainMap.MapProvider = OpenStreetMapProvider.Instance;
                    }
                    else if (Settings.Instance["MapProvider"] == typeof(BingHybridMapProvider).ToString())
                    {
                        MainMap.MapProvider = BingHybridMapProvider.Instance;
                    } else if (Settings.Instance["MapProvider"] == typeof(OpenSeaMapHybridProvider).ToString())
                    {
                        MainMap.MapProvider = OpenSeaMapHybridProvider.Instance;
                    }
                }
            }
            catch { }

            // In GMap.NET, ServerOnly makes tiles come from the provider's server rather than the
            // local cache, even though a cache directory is still set on the next line.
            GMaps.Instance.Mode = AccessMode.ServerOnly;
            MainMap.CacheLocation = Settings.GetMapCacheDirectory();
            MainMap.MapScaleInfoEnabled = true;
            // Stops the map from taking keyboard focus when the mouse merely passes over it, so
            // typing in other controls such as the text boxes is not interrupted.
            MainMap.DisableFocusOnMouseEnter = true;

            /* Hook events */

            MainMap.MouseDown += onMouseDown;
            MainMap.MouseUp += onMouseUp;
            MainMap.MouseMove += onMouseMove;
            MainMap.OnMarkerEnter += onMarkerEnter;
            MainMap.OnMarkerLeave += onMarkerLeave;
            MainMap.OnMarkerClick += onMarkerClick;


            // Each tool button only assigns SelectedTool; highlighting and resetting colours is
            // handled entirely by the property setter.
            this.BTN_wp_Takeoff.Click += (sender, e) => SelectedTool = GdPlannerTools.TAKEOFF;
            this.BTN_wp_Waypoint.Click += (sender, e) => SelectedTool = GdPlannerTools.WAYPOINT;
            this.BTN_wp_Loiter.Click += (sender, e) => SelectedTool = GdPlannerTools.LOITER;
            this.BTN_wp_Survey.Click += (sender, e) => SelectedTool = GdPlannerTools.SURVEY_GRID_PATTERN;
            this.BTN_wp_Coridor.Click += (sender, e) => SelectedTool = GdPlannerTools.CORRIDOR_PATTERN;
            this.BTN_wp_Land.Click += (sender, e) => SelectedTool = GdPlannerTools.LAND;
            this.BTN_wp_POI.Click += (sender, e) => SelectedTool = GdPlannerTools.POI;
            this.BTN_wp_NoFlyRect.Click += (sender, e) => SelectedTool = GdPlannerTools.GEOFENCE;
            this.BTN_wp_NoFlyCircle.Click += (sender, e) => SelectedTool = GdPlannerTools.GEOFENCE_CIRCLE;
            this.BTN_wp_RallyPoint.Click += (sender, e) => SelectedTool = GdPlannerTools.RALLY;
            // Matches the default tool for MISSION, the mode _toolsMode starts in, and differs
            // from the WAYPOINT field default so the highlight is applied.
            SelectedTool = GdPlannerTools.TAKEOFF;


            toolTip.SetToolTip(BTN_wp_Takeoff, L.GetResourceValue("Takeoff waypoint tool"));
            toolTip.SetToolTip(BTN_wp_Waypoint, L.GetResourceValue("Navigation waypoint tool"));
            toolTip.SetToolTip(BTN_wp_Loiter, L.GetResourceValue("Loiter waypoint tool"));
            toolTip.SetToolTip(BTN_wp_Survey, L.GetResourceValue("Grid survey tool"));
            toolTip.SetToolTip(BTN_wp_Coridor, L.GetResourceValue("Coridor survey tool"));
            toolTip.SetToolTip(BTN_wp_Land, L.GetResourceValue("Land waypoint tool"));
            toolTip.SetToolTip(BTN_wp_NoFlyRect, L.GetResourceValue("Define no-fly zone polygon area"));
            toolTip.SetToolTip(BTN_wp_NoFlyCircle, L.GetResourceValue("Define no-fly zone circle area"));
            toolTip.SetToolTip(BTN_wp_RallyPoint, L.GetResourceValue("Define Rally point position"));

            toolTip.SetToolTip(ITB_ChangeAirspeed, L.GetResourceValue("Change mission airspeed"));
            toolTip.SetToolTip(ITB_ChangeAltitude, L.GetResourceValue("Change loiter altitude"));
            toolTip.SetToolTip(ITB_ChangeLoiterRadius, L.GetResourceValue("Change loiter radius parameter"));
            toolTip.SetToolTip(ITB_ChangeLoiterYaw, L.GetResourceValue("Change loiter yaw parameter"));

            toolTip.SetToolTip(BTN_StartAutoMission, L.GetResourceValue("Start mission flight immediately"));
            toolTip.SetToolTip(BTN_Hold, L.GetResourceValue("Start loitering at current position"));
            toolTip.SetToolTip(BTN_Resume, L.GetResourceValue("Resume mission flight mode"));
            toolTip.SetToolTip(BTN_Return, L.GetResourceValue("Go to take-off position and wait"));
            toolTip.SetToolTip(BTN_Land, L.GetResourceValue("Emergency land at current position immediately"));

            // The fence and rally panels are moved onto the mission panel's position, so the three
            // panels share one spot and SetToolsMode keeps at most one of them visible.
            FenceToolsPanel.Visible = false;
            FenceToolsPanel.Location = ToolsPanel.Location;
            RallyToolsPanel.Visible = false;
            RallyToolsPanel.Location = ToolsPanel.Location;

            DockText = "Main Map";
            // The warning overlay is turned off while the rest of the form is wired, then turned
            // back on further down with its list cleared and only "Not connected" pushed, which
            // matches the state before any connection.
            MainMap.ShowWarningOverlay = false;

            BTN_StartAutoMission.Click += StartAutoMissionQuick;
            BTN_Hold.Click += HoldQuick;
            BTN_Resume.Click += ResumeMissionQuick;
            BTN_Return.Click += ReturnQuick;
            BTN_Land.Click += LandQuick;

            HookEvents();

            disableContextMenu();

            MainMap.ShowWarningOverlay = true;
            MainMap.CleanWarningMessages();
            MainMap.PushWarningMessage("Not connected");

            // Closing the planning menu any way other than clicking an item (for example clicking
            // away or pressing Escape) clears the selected map point. After an item click the
            // point is kept for that item's handler.
            MapPlanningToolsMenu.Closing += (sender, e) =>
            {
                if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
                {
                    GDMap.SelectedPointReset();
                }
            };

            // The loiter yaw box starts with the text "NaN", steps by 10 and accepts -300 to 500
            // with no unit conversion; its reset button uses the infinity icons set just below.
            SetInitialValuesToITB(ITB_ChangeLoiterYaw, "NaN", 10,
                               new List<InteractiveTextBox.Range>()
                               {
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= -300,
                                        maxValue= 500
                                    }
                               });
            ITB_ChangeLoiterYaw.resetImageBlack = Resources.infinity_black_23;
            ITB_ChangeLoiterYaw.resetImageWhite = Resources.infinity_white_23;
            ITB_ChangeLoiterYaw.SwitchIcons(false);


            // Two ranges leave out the band between -80 and 80 in display units. In metres, 50
            // falls outside both ranges, while 120 and -120 each fall inside one. The step is 10 m
            // converted to display units.
            SetInitialValuesToITB(ITB_ChangeLoiterRadius, DEFAULT_LOITER_RADIUS.ToString(), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10),
                               new List<InteractiveTextBox.Range>()
                               {
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= (float)MainView.UnitsConverter.DistanceToDisplayUnits(-1000),
                                        maxValue= (float)MainView.UnitsConverter.DistanceToDisplayUnits(-80)
                                    },
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= (float)MainView.UnitsConverter.DistanceToDisplayUnits(80),
                                        maxValue= (float)MainView.UnitsConverter.DistanceToDisplayUnits(1000)
                                    }
                               });


            // Altitude starts at the text "100", steps by 10 converted to display units, and
            // accepts ±10000 converted the same way.
            SetInitialValuesToITB(ITB_ChangeAltitude, "100", (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10),
                               new List<InteractiveTextBox.Range>()
                               {
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= (float)MainView.UnitsConverter.AltitudeToDisplayUnits(-10000),
                                        maxValue= (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10000)
                                    }
                               });

            // Airspeed starts at the text "18", steps by 0.5 converted to display units, and
            // accepts 17 to 35 converted; the default text itself is not converted.
            SetInitialValuesToITB(ITB_ChangeAirspeed, "18", (float)MainView.UnitsConverter.SpeedToDisplayUnits(0.5),
                               new List<InteractiveTextBox.Range>()
                               {
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= (float)MainView.UnitsConverter.SpeedToDisplayUnits(17),
                                        maxValue= (float)MainView.UnitsConverter.SpeedToDisplayUnits(35)
                                    }
                               });

            // Runs after all four boxes have their ranges, values and steps set.
            HookEventsToITB();

            // On each connection this subscribes to VTOL status changes, refreshes the quick
            // actions and controls for the current flight mode, and clears the plane route and
            // track. A failure while clearing is logged, not thrown.
            MainView.Connected += (s, e) =>
            {
                MainView.MavConnection.OnVtolStatusChanged += Cs_OnVtolStatusChanged;
                ToggleQuickActions(MainView.MavConnection.CurrentState.VehicleFlightMode);
                ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);
                try
                {
                    GDMap.planeoverlay.Routes.Clear();
                    GDMap.planetrack.Points.Clear();
                }
                catch (Exception ex) { MainView.log.Error("Routes clear on BTN_Connect failed.", ex); }
            };

            MainView.Disconnected += (s, e) =>
            {
                // Removes the handler added in the Connected handler, so repeated connect and
                // disconnect cycles do not stack VTOL handlers. It reads MainView.MavConnection
                // and its CurrentState when the event fires.
                MainView.MavConnection.OnVtolStatusChanged -= Cs_OnVtolStatusChanged;
                ToggleQuickActions(MainView.MavConnection.CurrentState.VehicleFlightMode);
                ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);
            };

            // Seven special-action items share one click handler; their Text is localized while
            // their Name stays fixed across languages.
            this.insertSpecialActionWaypoint.DropDownItems.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem(){ Name = "do_TransitionToPlane", Text = L.GetResourceValue ("Transition to Plane")},
                new ToolStripMenuItem(){ Name = "do_TransitionToCopter", Text = L.GetResourceValue ("Transition to Copter")},
                new ToolStripMenuItem(){ Name = "do_ChangeSpeed", Text = L.GetResourceValue ("Change Airspeed")},
                new ToolStripMenuItem(){ Name = "do_LandStart", Text = L.GetResourceValue ("Land Start")},
                new ToolStripMenuItem(){ Name = "do_Trigger", Text = L.GetResourceValue ("Trigger Camera")},
                new ToolStripMenuItem(){ Name = "do_JumpToWp", Text = L.GetResourceValue ("Jump to Waypoint")},
                new ToolStripMenuItem(){ Name = "do_Delay", Text = L.GetResourceValue ("Delay")}
            });
            foreach (ToolStripMenuItem item in this.insertSpecialActionWaypoint.DropDownItems)
                item.Click += addSpecialCommand_Click;

            // The map's wind display takes its speed units from the same converter that the text
            // box ranges use.
            MainMap.WindSpeedUnits = MainView.UnitsConverter.GetSpeedUnits;

            InitGeolocationUpdate();

            // The label shows the starting zoom, and each later change comes through onZoomChange
            // into ChangeZoomText.
            LBL_ZOOM.Text = GDMap.MapControl.Zoom.ToString();
            GDMap.MapControl.onZoomChange += ChangeZoomText;
            // Resizing the bottom panel is queued with BeginInvoke, so it runs after the current
            // layout pass. The IsHandleCreated check is needed because BeginInvoke throws before
            // the window handle exists.
            foreach (Control label in MapInfoPanel.Controls) label.SizeChanged += (s, e) => { if (IsHandleCreated) BeginInvoke((MethodInvoker)resizeBottomInfoPanel); };
        }

        /// <summary>
        /// Change zoom label
        /// </summary>
        /// <param name="zoom"></param>
        private void ChangeZoomText(int zoom)
        {
            LBL_ZOOM.Text = zoom.ToString();
        }

        private void InitGeolocationUpdate()
        {
            geoLocation = Geolocation.GetInstance();
            // A Windows Forms timer ticks on the UI thread, so updateLaptopMarker can touch the
            // overlays directly. The first tick comes only after 5 seconds, so there is no update
            // at startup.
            System.Windows.Forms.Timer geolocation_timer = new System.Windows.Forms.Timer
            {
                Enabled = true,
                Interval = 5000  // Every 5 sec
            };
            geolocation_timer.Tick += (sender, e) => updateLaptopMarker();
            // The timer goes with the map window.
            Disposed += (sender, e) => geolocation_timer.Dispose();
        }

        private void updateLaptopMarker()
        {
            try
            {
                // Weather is only refreshed while disconnected. Any exception is logged as a
                // warning, so the marker update below still runs.
                if (!MainView.GetInstance().IsConnected)
                {
                    UpdateWeather();
                }
            }
            catch (Exception ex)
            {
                MainView.log.Warning("DockMap: Update weather failed.", ex);
            }

            // The marker is rebuilt only when the location is known (not Empty) and differs from
            // the last one drawn. The same position on two ticks causes no work.
            if (!laptopMarkerPosition.Equals(geoLocation.GetLocation) && geoLocation.GetLocation != PointLatLng.Empty)
            {
                // Clearing the whole ground overlay before adding the marker leaves it holding
                // only this one marker.
                GDMap.groundoverlay.Markers.Clear();
                // The marker never shows a tooltip and is not hit-testable, so it does not
                // intercept clicks or hover events on the map.
                GDMap.groundoverlay.Markers.Add(new GMapMarkerGCS(geoLocation.GetLocation)
                {
                    ToolTipMode = MarkerTooltipMode.Never,
                    IsHitTestVisible = false
                });
                laptopMarkerPosition = geoLocation.GetLocation;
            }
        }

        /// <summary>
        /// Update the loiter marker when the vtol mode change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cs_OnVtolStatusChanged(object sender, MavVtolState e)
        {
            // The fixed-wing and multicopter states both set the same ±10000 altitude range and
            // refresh the loiter marker. The transition state and any other state leave everything
            // unchanged.
            switch (e)
            {
                case MavVtolState.FW:
                    ITB_ChangeAltitude.SetAllowedRange(new List<InteractiveTextBox.Range>()
                               {
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= (float)MainView.UnitsConverter.AltitudeToDisplayUnits(-10000),
                                        maxValue= (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10000)
                                    }
                               });
                    updateLoiterMarker(true);
                    break;
                case MavVtolState.TRANSITION_TO_FW:
                    break;
                case MavVtolState.MC:
                    ITB_ChangeAltitude.SetAllowedRange(new List<InteractiveTextBox.Range>()
                               {
                                    new InteractiveTextBox.Range()
                                    {
                                        minValue= (float)MainView.UnitsConverter.AltitudeToDisplayUnits(-10000),
                                        maxValue= (float)MainView.UnitsConverter.AltitudeToDisplayUnits(10000)
                                    }
                               });
                    updateLoiterMarker(true);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Applies the allowed range first, then the text value, then the step size; the
        /// constructor uses it for each of the four interactive text boxes.
        /// </summary>
        private void SetInitialValuesToITB(InteractiveTextBox control, string value, float increment, List<InteractiveTextBox.Range> allowedRange)
        {
            control.SetAllowedRange(allowedRange);
            control.Value = value;
            control.Increment = increment;
        }

        #endregion
       
    }
}
