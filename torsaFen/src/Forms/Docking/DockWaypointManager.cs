/*
 * Shows the current mission's waypoints, geofences or rally points as a table and keeps the map's
 * tool mode in step with the chosen kind. The three buttons call SetMode, which stores the mode,
 * tells the map, highlights the matching button and rebuilds the list. RefreshList rereads
 * everything from MainView.Mission on every mode switch and on every CollectionChanged, which may
 * arrive from another thread and so goes through RefreshListSafe. Picking a row writes its index
 * back as the mission's selected waypoint, geofence or rally point, which works because rows are
 * added in the mission's own order.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;
using Localization;
using torsaFen.MissionStorage;

namespace torsaFen.Forms.Docking
{
    /// <summary>
    /// Lists the mission items, the geofences or the rally points, and switches the map's planning
    /// tools to the same kind. Picking a geofence highlights it on the map.
    /// </summary>
    public class DockWaypointManager : DarkToolWindow
    {
        /// <summary> What the map plans and this window lists. </summary>
        public enum ToolsMode
        {
            MISSION,
            FENCE,
            RALLY
        }

        LanguageProvider L = new LanguageProvider(typeof(DockWaypointManager));

        /// <summary>
        /// Read by RefreshList and the selection handler to choose the columns and which selection
        /// to set; only SetMode changes it.
        /// </summary>
        private ToolsMode mode = ToolsMode.MISSION;
        private FlowLayoutPanel ModePanel;
        private DarkButton BTN_Mission;
        private DarkButton BTN_Fence;
        private DarkButton BTN_Rally;
        private ListView ItemsList;
        /// <summary>
        /// True while RefreshList rebuilds the rows, so selection events raised by clearing the
        /// list are not written back to the mission.
        /// </summary>
        private bool filling;

        public DockWaypointManager()
        {
            InitializeComponent();

            BTN_Mission.Click += (sender, e) => SetMode(ToolsMode.MISSION);
            BTN_Fence.Click += (sender, e) => SetMode(ToolsMode.FENCE);
            BTN_Rally.Click += (sender, e) => SetMode(ToolsMode.RALLY);
            ItemsList.SelectedIndexChanged += ItemsList_SelectedIndexChanged;
            MainView.Mission.CollectionChanged += Mission_CollectionChanged;

            // Builds the first list and, if the map already exists, puts the map into mission mode
            // too.
            SetMode(ToolsMode.MISSION);
        }

        private void SetMode(ToolsMode newMode)
        {
            mode = newMode;
            // The map may not exist yet when this window is built; then only the list follows the
            // mode.
            if (MainView._dockMap != null)
                MainView._dockMap.SetToolsMode(newMode);

            Color highLight = Color.FromArgb(72, 95, 154);
            BTN_Mission.BackColor = newMode == ToolsMode.MISSION ? highLight : DarkUI.Config.Colors.GreyBackground;
            BTN_Fence.BackColor = newMode == ToolsMode.FENCE ? highLight : DarkUI.Config.Colors.GreyBackground;
            BTN_Rally.BackColor = newMode == ToolsMode.RALLY ? highLight : DarkUI.Config.Colors.GreyBackground;
            RefreshList();
        }

        // Mission changes can come from the sync thread.
        private void Mission_CollectionChanged(object sender, Mission.CollectionChangedEventArguments e) => RefreshListSafe();

        // The mission outlives the window.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                MainView.Mission.CollectionChanged -= Mission_CollectionChanged;
            base.Dispose(disposing);
        }

        private void RefreshListSafe()
        {
            // Without a handle the update is dropped, since BeginInvoke needs one; the list is
            // filled again on the next SetMode or mission change.
            if (InvokeRequired)
            {
                if (IsHandleCreated) BeginInvoke((MethodInvoker)RefreshList);
            }
            else
                RefreshList();
        }

        private void RefreshList()
        {
            filling = true;
            ItemsList.BeginUpdate();
            ItemsList.Items.Clear();
            // Columns are cleared too because each mode has its own set and number of columns.
            ItemsList.Columns.Clear();
            var units = MainView.UnitsConverter;
            // Seven decimals, formatted with the invariant culture so the separator is always a
            // dot.
            string coordFormat = "0.0000000";

            if (mode == ToolsMode.MISSION)
            {
                AddColumns("#", "Command", "Latitude", "Longitude", L.GetResourceValue("Altitude") + " (" + units.GetAltitudeUnits + ")");
                // Row i+1 shows waypoint i, so the first row reads 1 and the row index equals the
                // waypoint index.
                for (int i = 0; i < MainView.Mission.WaypointCount; i++)
                {
                    Locationwp wp = MainView.Mission.GetWaypoint(i).Waypoint;
                    // The altitude is converted to display units and then truncated by the int
                    // cast, so 12.9 shows as 12.
                    AddRow((i + 1).ToString(), CommandName(wp.id), wp.lat.ToString(coordFormat, CultureInfo.InvariantCulture),
                        wp.lng.ToString(coordFormat, CultureInfo.InvariantCulture), ((int)units.AltitudeToDisplayUnits(wp.alt)).ToString());
                }
            }
            else if (mode == ToolsMode.FENCE)
            {
                AddColumns("#", "Type", "Latitude", "Longitude", L.GetResourceValue("Radius") + " (" + units.GetDistanceUnits + ")", "Active");
                int i = 0;
                foreach (GeoFence fence in MainView.Mission.GetGeoFences())
                {
                    // Only circular fences show a radius, taken from p1; other fences leave that
                    // cell empty.
                    AddRow((++i).ToString(), CommandName(fence.Waypoint.id), fence.Waypoint.lat.ToString(coordFormat, CultureInfo.InvariantCulture),
                        fence.Waypoint.lng.ToString(coordFormat, CultureInfo.InvariantCulture),
                        fence.IsCircle ? ((int)units.DistanceToDisplayUnits(fence.Waypoint.p1)).ToString() : "", fence.active ? "Yes" : "No");
                }
            }
            else
            {
                AddColumns("#", "Name", "Latitude", "Longitude");
                int i = 0;
                foreach (RallyPoint rally in MainView.Mission.GetRallyPoints())
                    AddRow((++i).ToString(), rally.Name, rally.Waypoint.lat.ToString(coordFormat, CultureInfo.InvariantCulture),
                        rally.Waypoint.lng.ToString(coordFormat, CultureInfo.InvariantCulture));
            }
            ItemsList.EndUpdate();
            filling = false;
        }

        private void AddColumns(params string[] names)
        {
            // The number column is 30 pixels wide, every other column 80.
            foreach (string name in names)
                ItemsList.Columns.Add(name, name == "#" ? 30 : 80);
        }

        private void AddRow(params string[] cells)
        {
            ItemsList.Items.Add(new ListViewItem(cells));
        }

        private static string CommandName(ushort id)
        {
            // Custom ids take priority; any other id is shown as its MAV_CMD name, or as the bare
            // number when MAV_CMD has no member for it.
            if (Enum.IsDefined(typeof(MAV_MISSION_CUSTOM), id))
                return ((MAV_MISSION_CUSTOM)id).ToString();
            return Enum.ToObject(typeof(MAVLink.MAV_CMD), id).ToString();
        }

        private void ItemsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (filling || ItemsList.SelectedIndices.Count == 0) return;
            // MultiSelect is off, so there is at most one selected index.
            int index = ItemsList.SelectedIndices[0];
            if (mode == ToolsMode.MISSION)
                MainView.Mission.SelectedWaypoint = index;
            else if (mode == ToolsMode.FENCE)
                MainView.Mission.SelectedGeofence = index;
            else
                MainView.Mission.SelectedRallyWaypoint = index;
        }

        /// <summary>
        /// ModePanel is added after ItemsList so it docks first and takes the top strip, and the
        /// list fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            this.ModePanel = new FlowLayoutPanel();
            this.BTN_Mission = new DarkButton();
            this.BTN_Fence = new DarkButton();
            this.BTN_Rally = new DarkButton();
            this.ItemsList = new ListView();
            this.ModePanel.SuspendLayout();
            this.SuspendLayout();

            this.BTN_Mission.Text = L.GetResourceValue("Mission");
            this.BTN_Fence.Text = L.GetResourceValue("Geofence");
            this.BTN_Rally.Text = L.GetResourceValue("Rally");
            foreach (DarkButton button in new[] { BTN_Mission, BTN_Fence, BTN_Rally })
            {
                button.Size = new Size(70, 26);
                button.Margin = new Padding(2);
            }
            this.ModePanel.Controls.AddRange(new Control[] { BTN_Mission, BTN_Fence, BTN_Rally });
            this.ModePanel.Dock = DockStyle.Top;
            this.ModePanel.Height = 34;

            this.ItemsList.Dock = DockStyle.Fill;
            this.ItemsList.View = View.Details;
            this.ItemsList.FullRowSelect = true;
            this.ItemsList.MultiSelect = false;
            this.ItemsList.HideSelection = false;
            this.ItemsList.BorderStyle = BorderStyle.None;
            this.ItemsList.BackColor = Color.FromArgb(60, 63, 65);
            this.ItemsList.ForeColor = Color.FromArgb(220, 220, 220);

            this.Controls.Add(this.ItemsList);
            this.Controls.Add(this.ModePanel);
            this.DefaultDockArea = DarkDockArea.Right;
            this.DockText = L.GetResourceValue("Waypoint Manager");
            this.Name = "DockWaypointManager";
            this.SerializationKey = "DockWaypointManager";
            this.Size = new Size(300, 300);
            this.ModePanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
