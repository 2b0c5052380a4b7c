using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using torsaFen.Forms.CustomControls;
using torsaFen.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Docking;
using DarkUI.Forms;
using Localization;
using Newtonsoft.Json.Linq;
using GMapProvider = GMap.NET.MapProviders.GMapProvider;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// MainMap is added to Controls last, so it sits at the back of the z-order beneath the
        /// overlay panels and buttons; adding it earlier would hide them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MapPlanningToolsMenu = new DarkUI.Controls.DarkContextMenu();
            this.insertSpecialActionWaypoint = new System.Windows.Forms.ToolStripMenuItem();
            this.reverseMissionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSelectedWaypointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAltitudeOverTerrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.insertWaypointBeforeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertWaypointAfterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertPTCAfterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAsCurrentWaypointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MapActionsMenu = new DarkUI.Controls.DarkContextMenu();
            this.flyHereAndLoiterToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.flyToWaypointDialogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setCameraPointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowCameraPOIList = new System.Windows.Forms.ToolStripMenuItem();
            this.refineUavGpsPositionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refineUavGpsPositionToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolsPanel = new System.Windows.Forms.Panel();
            this.BTN_wp_Takeoff = new System.Windows.Forms.Button();
            this.BTN_wp_POI = new System.Windows.Forms.Button();
            this.BTN_wp_Coridor = new System.Windows.Forms.Button();
            this.BTN_wp_Survey = new System.Windows.Forms.Button();
            this.BTN_wp_Loiter = new System.Windows.Forms.Button();
            this.BTN_wp_Land = new System.Windows.Forms.Button();
            this.BTN_wp_Waypoint = new System.Windows.Forms.Button();
            this.WeatherPanel = new System.Windows.Forms.Panel();
            this.WeatherIcon = new System.Windows.Forms.PictureBox();
            this.WeatherInfoString1 = new DarkUI.Controls.DarkLabel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.BTN_ZoomOut = new System.Windows.Forms.Button();
            this.BTN_ZoomIn = new System.Windows.Forms.Button();
            this.MapInfoPanel = new System.Windows.Forms.Panel();
            this.LBL_AMSL = new DarkUI.Controls.DarkLabel();
            this.LBL_amsl = new DarkUI.Controls.DarkLabel();
            this.LBL_ZOOM = new DarkUI.Controls.DarkLabel();
            this.LBL_zoom = new DarkUI.Controls.DarkLabel();
            this.LBL_MissionDistance = new DarkUI.Controls.DarkLabel();
            this.LBL_mission_distance = new DarkUI.Controls.DarkLabel();
            this.LBL_coordinates = new DarkUI.Controls.DarkLabel();
            this.MainMap = new GMap.NET.WindowsForms.GMapControl();
            this.BTN_StartAutoMission = new DarkUI.Controls.DarkButton();
            this.BTN_Hold = new DarkUI.Controls.DarkButton();
            this.BTN_Resume = new DarkUI.Controls.DarkButton();
            this.BTN_Land = new DarkUI.Controls.DarkButton();
            this.BTN_Return = new DarkUI.Controls.DarkButton();
            this.FenceToolsPanel = new System.Windows.Forms.Panel();
            this.BTN_wp_RallyPoint = new System.Windows.Forms.Button();
            this.BTN_wp_NoFlyCircle = new System.Windows.Forms.Button();
            this.BTN_wp_NoFlyRect = new System.Windows.Forms.Button();
            this.ITB_ChangeLoiterYaw = new torsaFen.Forms.CustomControls.InteractiveTextBox();
            this.ITB_ChangeLoiterRadius = new torsaFen.Forms.CustomControls.InteractiveTextBox();
            this.ITB_ChangeAltitude = new torsaFen.Forms.CustomControls.InteractiveTextBox();
            this.ITB_ChangeAirspeed = new torsaFen.Forms.CustomControls.InteractiveTextBox();
            this.RallyToolsPanel = new System.Windows.Forms.Panel();
            this.MapPlanningToolsMenu.SuspendLayout();
            this.MapActionsMenu.SuspendLayout();
            this.ToolsPanel.SuspendLayout();
            this.WeatherPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.WeatherIcon)).BeginInit();
            this.MapInfoPanel.SuspendLayout();
            this.FenceToolsPanel.SuspendLayout();
            this.RallyToolsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MapPlanningToolsMenu
            // 
            this.MapPlanningToolsMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            this.MapPlanningToolsMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.MapPlanningToolsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertSpecialActionWaypoint,
            this.reverseMissionToolStripMenuItem,
            this.deleteSelectedWaypointToolStripMenuItem,
            this.setAltitudeOverTerrainToolStripMenuItem,
            this.toolStripSeparator1,
            this.insertWaypointBeforeToolStripMenuItem,
            this.insertWaypointAfterToolStripMenuItem,
            this.insertPTCAfterToolStripMenuItem,
            this.toolStripSeparator2,
            this.setAsCurrentWaypointToolStripMenuItem});
            this.MapPlanningToolsMenu.Name = "MapPlanningToolsMenu";
            this.MapPlanningToolsMenu.Size = new System.Drawing.Size(198, 172);
            // 
            // insertSpecialActionWaypoint
            // 
            this.insertSpecialActionWaypoint.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertSpecialActionWaypoint.Name = "insertSpecialActionWaypoint";
            this.insertSpecialActionWaypoint.Size = new System.Drawing.Size(197, 22);
            this.insertSpecialActionWaypoint.Text = L.GetResourceValue("Add action here");
            // 
            // reverseMissionToolStripMenuItem
            // 
            this.reverseMissionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.reverseMissionToolStripMenuItem.Name = "reverseMissionToolStripMenuItem";
            this.reverseMissionToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.reverseMissionToolStripMenuItem.Text = L.GetResourceValue("Reverse mission");
            this.reverseMissionToolStripMenuItem.Click += new System.EventHandler(this.reverseMissionToolStripMenuItem_Click);
            // 
            // deleteSelectedWaypointToolStripMenuItem
            // 
            this.deleteSelectedWaypointToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.deleteSelectedWaypointToolStripMenuItem.Name = "deleteSelectedWaypointToolStripMenuItem";
            this.deleteSelectedWaypointToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.deleteSelectedWaypointToolStripMenuItem.Text = L.GetResourceValue("Delete waypoint");
            this.deleteSelectedWaypointToolStripMenuItem.Click += new System.EventHandler(this.deleteSelectedWaypointToolStripMenuItem_Click);
            // 
            // setAltitudeOverTerrainToolStripMenuItem
            // 
            this.setAltitudeOverTerrainToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.setAltitudeOverTerrainToolStripMenuItem.Name = "setAltitudeOverTerrainToolStripMenuItem";
            this.setAltitudeOverTerrainToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.setAltitudeOverTerrainToolStripMenuItem.Text = L.GetResourceValue("Set altitude over terrain");
            this.setAltitudeOverTerrainToolStripMenuItem.Click += new System.EventHandler(this.setAltitudeOverTerrainToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(194, 6);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.toolStripSeparator2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(194, 6);
            // 
            // insertWaypointBeforeToolStripMenuItem
            // 
            this.insertWaypointBeforeToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertWaypointBeforeToolStripMenuItem.Name = "insertWaypointBeforeToolStripMenuItem";
            this.insertWaypointBeforeToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.insertWaypointBeforeToolStripMenuItem.Text = L.GetResourceValue("Insert waypoint before");
            this.insertWaypointBeforeToolStripMenuItem.Click += new System.EventHandler(this.insertWaypointBeforeToolStripMenuItem_Click);
            // 
            // insertWaypointAfterToolStripMenuItem
            // 
            this.insertWaypointAfterToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertWaypointAfterToolStripMenuItem.Name = "insertWaypointAfterToolStripMenuItem";
            this.insertWaypointAfterToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.insertWaypointAfterToolStripMenuItem.Text = L.GetResourceValue("Insert waypoint after");
            this.insertWaypointAfterToolStripMenuItem.Click += new System.EventHandler(this.insertWaypointAfterToolStripMenuItem_Click);
            // 
            // insertPTCAfterToolStripMenuItem
            // 
            this.insertPTCAfterToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.insertPTCAfterToolStripMenuItem.Name = "insertPTCAfterToolStripMenuItem";
            this.insertPTCAfterToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.insertPTCAfterToolStripMenuItem.Text = L.GetResourceValue("Insert PTC after");
            this.insertPTCAfterToolStripMenuItem.Click += new System.EventHandler(this.insertPTCAfterToolStripMenuItem_Click);
            // 
            // setAsCurrentWaypointToolStripMenuItem
            // 
            this.setAsCurrentWaypointToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.setAsCurrentWaypointToolStripMenuItem.Name = "setAsCurrentWaypointToolStripMenuItem";
            this.setAsCurrentWaypointToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.setAsCurrentWaypointToolStripMenuItem.Text = L.GetResourceValue("Set as current waypoint");
            this.setAsCurrentWaypointToolStripMenuItem.Click += new System.EventHandler(this.setAsCurrentWaypointToolStripMenuItem_Click);
            // 
            // MapActionsMenu
            // 
            this.MapActionsMenu.BackColor = System.Drawing.Color.FromArgb(60, 63, 65);
            this.MapActionsMenu.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.MapActionsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.flyHereAndLoiterToolStripMenuItem1,
            this.flyToWaypointDialogToolStripMenuItem,
            this.setCameraPointToolStripMenuItem,
            this.ShowCameraPOIList,
            new System.Windows.Forms.ToolStripSeparator()});
            this.MapActionsMenu.Name = "darkContextMenu";
            this.MapActionsMenu.Size = new System.Drawing.Size(131, 26);
            this.MapActionsMenu.Text = "Point Camera Here";
            // 
            // flyHereAndLoiterToolStripMenuItem1
            // 
            this.flyHereAndLoiterToolStripMenuItem1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.flyHereAndLoiterToolStripMenuItem1.Name = "flyHereAndLoiterToolStripMenuItem1";
            this.flyHereAndLoiterToolStripMenuItem1.Size = new System.Drawing.Size(130, 22);
            this.flyHereAndLoiterToolStripMenuItem1.Text = L.GetResourceValue("Loiter here");
            this.flyHereAndLoiterToolStripMenuItem1.Click += new System.EventHandler(this.goToLocation);
            // 
            // flyToWaypointDialogToolStripMenuItem
            // 
            this.flyToWaypointDialogToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.flyToWaypointDialogToolStripMenuItem.Name = "flyToWaypointDialogToolStripMenuItem";
            this.flyToWaypointDialogToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.flyToWaypointDialogToolStripMenuItem.Text = L.GetResourceValue("Set next waypoint.");
            this.flyToWaypointDialogToolStripMenuItem.Click += new System.EventHandler(this.goNextWaypointDialog);
            // 
            // setCameraPointToolStripMenuItem
            // 
            this.setCameraPointToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.setCameraPointToolStripMenuItem.Name = "setCameraPointToolStripMenuItem";
            this.setCameraPointToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.setCameraPointToolStripMenuItem.Text = L.GetResourceValue("Set Camera Point");
            this.setCameraPointToolStripMenuItem.Click += new System.EventHandler(this.SetCameraPointDialog);
            // 
            // ShowCameraPOIList
            // 
            this.ShowCameraPOIList.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.ShowCameraPOIList.Name = "ShowCameraPOIList";
            this.ShowCameraPOIList.Size = new System.Drawing.Size(130, 22);
            this.ShowCameraPOIList.Text = L.GetResourceValue("Show Camera Points List");
            this.ShowCameraPOIList.Click += new System.EventHandler(this.ShowCameraPOIListDialog);
            // 
            // refineUavGpsPositionToolStripMenuItem
            // 
            this.refineUavGpsPositionToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.refineUavGpsPositionToolStripMenuItem.Name = "refineUavGpsPositionToolStripMenuItem";
            this.refineUavGpsPositionToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
            this.refineUavGpsPositionToolStripMenuItem.Text = L.GetResourceValue("Refine UAV GPS Position.");
            this.refineUavGpsPositionToolStripMenuItem.Click += new System.EventHandler(this.refineUavGPSPosition);
            this.MapActionsMenu.Items.Add(this.refineUavGpsPositionToolStripMenuItem);
            // 
            // refineUavGpsPositionToolStripMenuItem2
            // 
            this.refineUavGpsPositionToolStripMenuItem2.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.refineUavGpsPositionToolStripMenuItem2.Name = "refineUavGpsPositionToolStripMenuItem2";
            this.refineUavGpsPositionToolStripMenuItem2.Size = new System.Drawing.Size(130, 22);
            this.refineUavGpsPositionToolStripMenuItem2.Text = L.GetResourceValue("Refine UAV GPS Position.");
            this.refineUavGpsPositionToolStripMenuItem2.Click += new System.EventHandler(this.refineUavGPSPosition);
            this.MapPlanningToolsMenu.Items.Add(this.refineUavGpsPositionToolStripMenuItem2);
            // 
            // ToolsPanel
            // 
            this.ToolsPanel.Controls.Add(this.BTN_wp_Takeoff);
            this.ToolsPanel.Controls.Add(this.BTN_wp_Waypoint);
            this.ToolsPanel.Controls.Add(this.BTN_wp_Loiter);
            this.ToolsPanel.Controls.Add(this.BTN_wp_Coridor);
            this.ToolsPanel.Controls.Add(this.BTN_wp_Survey);
            this.ToolsPanel.Controls.Add(this.BTN_wp_Land);
            this.ToolsPanel.Controls.Add(this.BTN_wp_POI);
            this.ToolsPanel.Location = new System.Drawing.Point(6, 6);
            this.ToolsPanel.Name = "ToolsPanel";
            this.ToolsPanel.Padding = new System.Windows.Forms.Padding(3);
            this.ToolsPanel.Size = new System.Drawing.Size(36, 254);
            this.ToolsPanel.TabIndex = 19;
            // 
            // BTN_wp_Takeoff
            // 
            this.BTN_wp_Takeoff.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_Takeoff.BackColor = System.Drawing.Color.Transparent;
            this.BTN_wp_Takeoff.BackgroundImage = global::torsaFen.Properties.Resources.takeoff;
            this.BTN_wp_Takeoff.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_Takeoff.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_Takeoff.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_Takeoff.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_Takeoff.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_Takeoff.Location = new System.Drawing.Point(3, 3);
            this.BTN_wp_Takeoff.Name = "BTN_wp_Takeoff";
            this.BTN_wp_Takeoff.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_Takeoff.TabIndex = 7;
            this.BTN_wp_Takeoff.Tag = "Takeoff";
            this.BTN_wp_Takeoff.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_Takeoff.UseVisualStyleBackColor = false;
            // 
            // BTN_wp_POI
            // 
            this.BTN_wp_POI.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_POI.BackgroundImage = global::torsaFen.Properties.Resources.poi;
            this.BTN_wp_POI.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_POI.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_POI.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_POI.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_POI.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_POI.Location = new System.Drawing.Point(3, 219);
            this.BTN_wp_POI.Name = "BTN_wp_POI";
            this.BTN_wp_POI.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_POI.TabIndex = 0;
            this.BTN_wp_POI.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolTip.SetToolTip(this.BTN_wp_POI, "Point Camera");
            this.BTN_wp_POI.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_Coridor
            // 
            this.BTN_wp_Coridor.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_Coridor.BackgroundImage = global::torsaFen.Properties.Resources.corridor;
            this.BTN_wp_Coridor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_Coridor.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_Coridor.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_Coridor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_Coridor.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_Coridor.Location = new System.Drawing.Point(3, 147);
            this.BTN_wp_Coridor.Name = "BTN_wp_Coridor";
            this.BTN_wp_Coridor.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_Coridor.TabIndex = 13;
            this.BTN_wp_Coridor.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_Coridor.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_Survey
            // 
            this.BTN_wp_Survey.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_Survey.BackgroundImage = global::torsaFen.Properties.Resources.survey;
            this.BTN_wp_Survey.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_Survey.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_Survey.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_Survey.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_Survey.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_Survey.Location = new System.Drawing.Point(3, 111);
            this.BTN_wp_Survey.Name = "BTN_wp_Survey";
            this.BTN_wp_Survey.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_Survey.TabIndex = 11;
            this.BTN_wp_Survey.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_Survey.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_Loiter
            // 
            this.BTN_wp_Loiter.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_Loiter.BackgroundImage = global::torsaFen.Properties.Resources.loiter;
            this.BTN_wp_Loiter.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_Loiter.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_Loiter.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_Loiter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_Loiter.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_Loiter.Location = new System.Drawing.Point(3, 75);
            this.BTN_wp_Loiter.Name = "BTN_wp_Loiter";
            this.BTN_wp_Loiter.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_Loiter.TabIndex = 10;
            this.BTN_wp_Loiter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_Loiter.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_Land
            // 
            this.BTN_wp_Land.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_Land.BackgroundImage = global::torsaFen.Properties.Resources.land;
            this.BTN_wp_Land.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_Land.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_Land.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_Land.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_Land.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_Land.Location = new System.Drawing.Point(3, 183);
            this.BTN_wp_Land.Name = "BTN_wp_Land";
            this.BTN_wp_Land.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_Land.TabIndex = 9;
            this.BTN_wp_Land.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_Land.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_Waypoint
            // 
            this.BTN_wp_Waypoint.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_Waypoint.BackgroundImage = global::torsaFen.Properties.Resources.waypoint;
            this.BTN_wp_Waypoint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_Waypoint.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_Waypoint.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_Waypoint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_Waypoint.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_Waypoint.Location = new System.Drawing.Point(3, 39);
            this.BTN_wp_Waypoint.Name = "BTN_wp_Waypoint";
            this.BTN_wp_Waypoint.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_Waypoint.TabIndex = 8;
            this.BTN_wp_Waypoint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_Waypoint.UseVisualStyleBackColor = true;
            // 
            // WeatherPanel
            // 
            this.WeatherPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.WeatherPanel.Controls.Add(this.WeatherIcon);
            this.WeatherPanel.Controls.Add(this.WeatherInfoString1);
            this.WeatherPanel.Location = new System.Drawing.Point(776, 6);
            this.WeatherPanel.Name = "WeatherPanel";
            this.WeatherPanel.Size = new System.Drawing.Size(223, 32);
            this.WeatherPanel.TabIndex = 25;
            this.WeatherPanel.Visible = false;
            // 
            // WeatherIcon
            // 
            this.WeatherIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.WeatherIcon.Location = new System.Drawing.Point(3, 3);
            this.WeatherIcon.Name = "WeatherIcon";
            this.WeatherIcon.Size = new System.Drawing.Size(25, 25);
            this.WeatherIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.WeatherIcon.TabIndex = 2;
            this.WeatherIcon.TabStop = false;
            // 
            // WeatherInfoString1
            // 
            this.WeatherInfoString1.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.WeatherInfoString1.Location = new System.Drawing.Point(34, 9);
            this.WeatherInfoString1.Name = "WeatherInfoString1";
            this.WeatherInfoString1.Size = new System.Drawing.Size(222, 17);
            this.WeatherInfoString1.TabIndex = 0;
            this.WeatherInfoString1.Text = "No Weather Info";
            // 
            // BTN_ZoomOut
            // 
            this.BTN_ZoomOut.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.BTN_ZoomOut.BackgroundImage = global::torsaFen.Properties.Resources.minus;
            this.BTN_ZoomOut.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.BTN_ZoomOut.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_ZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_ZoomOut.Location = new System.Drawing.Point(6, 578);
            this.BTN_ZoomOut.Name = "BTN_ZoomOut";
            this.BTN_ZoomOut.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_ZoomOut.Size = new System.Drawing.Size(31, 31);
            this.BTN_ZoomOut.TabIndex = 27;
            this.toolTip.SetToolTip(this.BTN_ZoomOut, L.GetResourceValue("Zoom out"));
            this.BTN_ZoomOut.UseVisualStyleBackColor = true;
            this.BTN_ZoomOut.Click += new System.EventHandler(this.BTN_ZoomOut_Click);
            // 
            // BTN_ZoomIn
            // 
            this.BTN_ZoomIn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.BTN_ZoomIn.BackgroundImage = global::torsaFen.Properties.Resources.plus;
            this.BTN_ZoomIn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.BTN_ZoomIn.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_ZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_ZoomIn.Location = new System.Drawing.Point(6, 541);
            this.BTN_ZoomIn.Name = "BTN_ZoomIn";
            this.BTN_ZoomIn.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_ZoomIn.Size = new System.Drawing.Size(31, 31);
            this.BTN_ZoomIn.TabIndex = 26;
            this.toolTip.SetToolTip(this.BTN_ZoomIn, L.GetResourceValue("Zoom in"));
            this.BTN_ZoomIn.UseVisualStyleBackColor = true;
            this.BTN_ZoomIn.Click += new System.EventHandler(this.BTN_ZoomIn_Click);
            // 
            // MapInfoPanel
            // 
            this.MapInfoPanel.AutoSize = false;
            this.MapInfoPanel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.MapInfoPanel.Controls.Add(this.LBL_AMSL);
            this.MapInfoPanel.Controls.Add(this.LBL_amsl);
            this.MapInfoPanel.Controls.Add(this.LBL_ZOOM);
            this.MapInfoPanel.Controls.Add(this.LBL_zoom);
            this.MapInfoPanel.Controls.Add(this.LBL_MissionDistance);
            this.MapInfoPanel.Controls.Add(this.LBL_mission_distance);
            this.MapInfoPanel.Controls.Add(this.LBL_coordinates);
            this.MapInfoPanel.Location = new System.Drawing.Point(43, 569);
            this.MapInfoPanel.Name = "MapInfoPanel";
            this.MapInfoPanel.Padding = new System.Windows.Forms.Padding(3);
            this.MapInfoPanel.Size = new System.Drawing.Size(250, 40);
            this.MapInfoPanel.TabIndex = 29;
            // 
            // LBL_AMSL
            // 
            this.LBL_AMSL.AutoSize = true;
            this.LBL_AMSL.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_AMSL.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_AMSL.Location = new System.Drawing.Point(164, 3);
            this.LBL_AMSL.Name = "LBL_AMSL";
            this.LBL_AMSL.Size = new System.Drawing.Size(24, 13);
            this.LBL_AMSL.TabIndex = 3;
            this.LBL_AMSL.Text = "0 m";
            // 
            // LBL_amsl
            // 
            this.LBL_amsl.AutoSize = true;
            this.LBL_amsl.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_amsl.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_amsl.Location = new System.Drawing.Point(117, 3);
            this.LBL_amsl.Name = "LBL_amsl";
            this.LBL_amsl.Size = new System.Drawing.Size(80, 13);
            this.LBL_amsl.TabIndex = 2;
            this.LBL_amsl.Text = L.GetResourceValue("  AMSL:");
            // 
            // LBL_ZOOM
            // 
            this.LBL_ZOOM.AutoSize = true;
            this.LBL_ZOOM.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_ZOOM.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_ZOOM.Location = new System.Drawing.Point(230, 3);
            this.LBL_ZOOM.Name = "LBL_ZOOM";
            this.LBL_ZOOM.Size = new System.Drawing.Size(24, 13);
            this.LBL_ZOOM.TabIndex = 3;
            this.LBL_ZOOM.Text = "0";
            // 
            // LBL_zoom
            // 
            this.LBL_zoom.AutoSize = true;
            this.LBL_zoom.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_zoom.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_zoom.Location = new System.Drawing.Point(195, 3);
            this.LBL_zoom.Name = "LBL_zoom";
            this.LBL_zoom.Size = new System.Drawing.Size(80, 13);
            this.LBL_zoom.TabIndex = 2;
            this.LBL_zoom.Text = L.GetResourceValue(" ZOOM:");
            // 
            // LBL_MissionDistance
            // 
            this.LBL_MissionDistance.AutoSize = true;
            this.LBL_MissionDistance.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_MissionDistance.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_MissionDistance.Location = new System.Drawing.Point(93, 3);
            this.LBL_MissionDistance.Name = "LBL_MissionDistance";
            this.LBL_MissionDistance.Size = new System.Drawing.Size(24, 13);
            this.LBL_MissionDistance.TabIndex = 1;
            this.LBL_MissionDistance.Text = "0 m";
            // 
            // LBL_mission_distance
            // 
            this.LBL_mission_distance.AutoSize = true;
            this.LBL_mission_distance.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_mission_distance.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_mission_distance.Location = new System.Drawing.Point(3, 3);
            this.LBL_mission_distance.Name = "LBL_mission_distance";
            this.LBL_mission_distance.Size = new System.Drawing.Size(90, 13);
            this.LBL_mission_distance.TabIndex = 0;
            this.LBL_mission_distance.Text = L.GetResourceValue("Mission Distance:");
            // 
            // LBL_coordinates
            // 
            this.LBL_coordinates.AutoSize = true;
            this.LBL_coordinates.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left);
            this.LBL_coordinates.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.LBL_coordinates.Location = new System.Drawing.Point(3, 23);
            this.LBL_coordinates.Name = "LBL_coordinates";
            this.LBL_coordinates.Size = new System.Drawing.Size(90, 13);
            this.LBL_coordinates.TabIndex = 0;
            this.LBL_coordinates.Text = "0    0";
            // 
            // MainMap
            // 
            this.MainMap.BackColor = System.Drawing.Color.Black;
            this.MainMap.Bearing = 0F;
            this.MainMap.CanDragMap = true;
            this.MainMap.ContextMenuStrip = this.MapPlanningToolsMenu;
            this.MainMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainMap.EmptyTileColor = System.Drawing.Color.Gray;
            this.MainMap.GrayScaleMode = false;
            this.MainMap.HelperLineOption = GMap.NET.WindowsForms.HelperLineOptions.DontShow;
            this.MainMap.IsZoomChanged = false;
            this.MainMap.LevelsKeepInMemory = 5;
            this.MainMap.Location = new System.Drawing.Point(3, 3);
            this.MainMap.MarkersEnabled = true;
            this.MainMap.MaxZoom = 24;
            this.MainMap.MinZoom = 0;
            this.MainMap.MouseWheelZoomEnabled = true;
            this.MainMap.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionWithoutCenter;
            this.MainMap.Name = "MainMap";
            this.MainMap.NegativeMode = false;
            this.MainMap.PolygonsEnabled = true;
            this.MainMap.RetryLoadTile = 0;
            this.MainMap.RoutesEnabled = true;
            this.MainMap.ScaleMode = GMap.NET.WindowsForms.ScaleModes.Fractional;
            this.MainMap.SelectedAreaFillColor = System.Drawing.Color.FromArgb(33, 65, 105, 225);
            this.MainMap.ShowTileGridLines = false;
            this.MainMap.Size = new System.Drawing.Size(999, 609);
            this.MainMap.TabIndex = 18;
            this.MainMap.Zoom = 3D;
            this.MainMap.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MainMap_MouseDoubleClick);

            // 
            // BTN_StartAutoMission
            // 
            this.BTN_StartAutoMission.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTN_StartAutoMission.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_StartAutoMission.Location = new System.Drawing.Point(424, 579);
            this.BTN_StartAutoMission.Name = "BTN_StartAutoMission";
            this.BTN_StartAutoMission.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_StartAutoMission.Size = new System.Drawing.Size(156, 30);
            this.BTN_StartAutoMission.TabIndex = 0;
            this.BTN_StartAutoMission.Text = L.GetResourceValue("Start Mission");
            this.BTN_StartAutoMission.Visible = false;

            // 
            // BTN_Hold
            // 
            this.BTN_Hold.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTN_Hold.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_Hold.Location = new System.Drawing.Point(342, 579);
            this.BTN_Hold.Name = "BTN_Hold";
            this.BTN_Hold.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Hold.Size = new System.Drawing.Size(75, 30);
            this.BTN_Hold.TabIndex = 1;
            this.BTN_Hold.Text = L.GetResourceValue("Hold");
            this.BTN_Hold.Visible = false;

            // 
            // BTN_Resume
            // 
            this.BTN_Resume.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTN_Resume.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_Resume.Location = new System.Drawing.Point(423, 579);
            this.BTN_Resume.Name = "BTN_Resume";
            this.BTN_Resume.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Resume.Size = new System.Drawing.Size(75, 30);
            this.BTN_Resume.TabIndex = 2;
            this.BTN_Resume.Text = L.GetResourceValue("Resume");
            this.BTN_Resume.Visible = false;

            // 
            // BTN_Land
            // 
            this.BTN_Land.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTN_Land.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_Land.Location = new System.Drawing.Point(504, 579);
            this.BTN_Land.Name = "BTN_Land";
            this.BTN_Land.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Land.Size = new System.Drawing.Size(75, 30);
            this.BTN_Land.TabIndex = 36;
            this.BTN_Land.Text = L.GetResourceValue("Land");
            this.BTN_Land.Visible = false;

            // 
            // BTN_Return
            // 
            this.BTN_Return.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTN_Return.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BTN_Return.Location = new System.Drawing.Point(585, 579);
            this.BTN_Return.Name = "BTN_Return";
            this.BTN_Return.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Return.Size = new System.Drawing.Size(75, 30);
            this.BTN_Return.TabIndex = 37;
            this.BTN_Return.Text = L.GetResourceValue("Return");
            this.BTN_Return.Visible = false;
            // 
            // FenceToolsPanel
            // 
            this.FenceToolsPanel.Controls.Add(this.BTN_wp_NoFlyCircle);
            this.FenceToolsPanel.Controls.Add(this.BTN_wp_NoFlyRect);
            this.FenceToolsPanel.Location = new System.Drawing.Point(45, 6);
            this.FenceToolsPanel.Name = "FenceToolsPanel";
            this.FenceToolsPanel.Padding = new System.Windows.Forms.Padding(3);
            this.FenceToolsPanel.Size = new System.Drawing.Size(36, 72);
            this.FenceToolsPanel.TabIndex = 42;
            // 
            // BTN_wp_RallyPoint
            // 
            this.BTN_wp_RallyPoint.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_RallyPoint.BackgroundImage = global::torsaFen.Properties.Resources.rally;
            this.BTN_wp_RallyPoint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_RallyPoint.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_RallyPoint.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_RallyPoint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_RallyPoint.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_RallyPoint.Location = new System.Drawing.Point(3, 3);
            this.BTN_wp_RallyPoint.Name = "BTN_wp_RallyPoint";
            this.BTN_wp_RallyPoint.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_RallyPoint.TabIndex = 17;
            this.BTN_wp_RallyPoint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_RallyPoint.UseVisualStyleBackColor = true;

            // 
            // BTN_wp_NoFlyCircle
            // 
            this.BTN_wp_NoFlyCircle.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_NoFlyCircle.BackgroundImage = global::torsaFen.Properties.Resources.geoCircle;
            this.BTN_wp_NoFlyCircle.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_NoFlyCircle.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_NoFlyCircle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_NoFlyCircle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_NoFlyCircle.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_NoFlyCircle.Location = new System.Drawing.Point(3, 39);
            this.BTN_wp_NoFlyCircle.Name = "BTN_wp_NoFlyCircle";
            this.BTN_wp_NoFlyCircle.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_NoFlyCircle.TabIndex = 16;
            this.BTN_wp_NoFlyCircle.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_NoFlyCircle.UseVisualStyleBackColor = true;
            // 
            // BTN_wp_NoFlyRect
            // 
            this.BTN_wp_NoFlyRect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BTN_wp_NoFlyRect.BackgroundImage = global::torsaFen.Properties.Resources.geoPoly;
            this.BTN_wp_NoFlyRect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BTN_wp_NoFlyRect.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.BTN_wp_NoFlyRect.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(72, 95, 154);
            this.BTN_wp_NoFlyRect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BTN_wp_NoFlyRect.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.BTN_wp_NoFlyRect.Location = new System.Drawing.Point(3, 3);
            this.BTN_wp_NoFlyRect.Name = "BTN_wp_NoFlyRect";
            this.BTN_wp_NoFlyRect.Size = new System.Drawing.Size(30, 30);
            this.BTN_wp_NoFlyRect.TabIndex = 15;
            this.BTN_wp_NoFlyRect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.BTN_wp_NoFlyRect.UseVisualStyleBackColor = true;

            // 
            // ITB_ChangeLoiterYaw
            // 
            this.ITB_ChangeLoiterYaw.ActionText = L.GetResourceValue("Set Loiter Yaw (deg)");
            this.ITB_ChangeLoiterYaw.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.ITB_ChangeLoiterYaw.Increment = 1F;
            this.ITB_ChangeLoiterYaw.IsDegreesValue = true;
            this.ITB_ChangeLoiterYaw.IsInputActive = false;
            this.ITB_ChangeLoiterYaw.Location = new System.Drawing.Point(800, 471);
            this.ITB_ChangeLoiterYaw.Name = "ITB_ChangeLoiterYaw";
            this.ITB_ChangeLoiterYaw.Size = new System.Drawing.Size(190, 25);
            this.ITB_ChangeLoiterYaw.TabIndex = 38;
            this.ITB_ChangeLoiterYaw.UseResetFunction = false;
            this.ITB_ChangeLoiterYaw.Value = "NaN";
            this.ITB_ChangeLoiterYaw.Visible = false;

            // 
            // ITB_ChangeLoiterRadius
            // 
            this.ITB_ChangeLoiterRadius.ActionText = L.GetResourceValue("Set Loiter Radius") + " (" + MainView.UnitsConverter.GetDistanceUnits + ")";
            this.ITB_ChangeLoiterRadius.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.ITB_ChangeLoiterRadius.Increment = 1F;
            this.ITB_ChangeLoiterRadius.IsDegreesValue = false;
            this.ITB_ChangeLoiterRadius.IsInputActive = false;
            this.ITB_ChangeLoiterRadius.Location = new System.Drawing.Point(800, 543);
            this.ITB_ChangeLoiterRadius.Name = "ITB_ChangeLoiterRadius";
            this.ITB_ChangeLoiterRadius.Size = new System.Drawing.Size(190, 25);
            this.ITB_ChangeLoiterRadius.TabIndex = 39;
            this.ITB_ChangeLoiterRadius.UseResetFunction = false;
            this.ITB_ChangeLoiterRadius.Value = "80";
            this.ITB_ChangeLoiterRadius.Visible = false;

            // 
            // ITB_ChangeAltitude
            // 
            this.ITB_ChangeAltitude.ActionText = L.GetResourceValue("Set Altitude") + " (" + MainView.UnitsConverter.GetAltitudeUnits + ")";
            this.ITB_ChangeAltitude.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.ITB_ChangeAltitude.Increment = 1F;
            this.ITB_ChangeAltitude.IsDegreesValue = false;
            this.ITB_ChangeAltitude.IsInputActive = false;
            this.ITB_ChangeAltitude.Location = new System.Drawing.Point(800, 507);
            this.ITB_ChangeAltitude.Name = "ITB_ChangeAltitude";
            this.ITB_ChangeAltitude.Size = new System.Drawing.Size(190, 25);
            this.ITB_ChangeAltitude.TabIndex = 40;
            this.ITB_ChangeAltitude.UseResetFunction = false;
            this.ITB_ChangeAltitude.Value = "NaN";
            this.ITB_ChangeAltitude.Visible = false;

            // 
            // ITB_ChangeAirspeed
            // 
            this.ITB_ChangeAirspeed.ActionText = L.GetResourceValue("Set Airspeed") + " (" + MainView.UnitsConverter.GetSpeedUnits + ")";
            this.ITB_ChangeAirspeed.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.ITB_ChangeAirspeed.Increment = 0.5F;
            this.ITB_ChangeAirspeed.IsDegreesValue = false;
            this.ITB_ChangeAirspeed.IsInputActive = false;
            this.ITB_ChangeAirspeed.Location = new System.Drawing.Point(800, 579);
            this.ITB_ChangeAirspeed.Name = "ITB_ChangeAirspeed";
            this.ITB_ChangeAirspeed.Size = new System.Drawing.Size(190, 25);
            this.ITB_ChangeAirspeed.TabIndex = 41;
            this.ITB_ChangeAirspeed.UseResetFunction = false;
            this.ITB_ChangeAirspeed.Value = "NaN";
            this.ITB_ChangeAirspeed.Visible = false;
            // 
            // RallyToolsPanel
            // 
            this.RallyToolsPanel.Controls.Add(this.BTN_wp_RallyPoint);
            this.RallyToolsPanel.Location = new System.Drawing.Point(84, 6);
            this.RallyToolsPanel.Name = "RallyToolsPanel";
            this.RallyToolsPanel.Size = new System.Drawing.Size(36, 36);
            this.RallyToolsPanel.TabIndex = 43;
            // 
            // DockMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.RallyToolsPanel);
            this.Controls.Add(this.FenceToolsPanel);
            this.Controls.Add(this.BTN_Return);
            this.Controls.Add(this.BTN_Land);
            this.Controls.Add(this.BTN_Resume);
            this.Controls.Add(this.BTN_Hold);
            this.Controls.Add(this.BTN_StartAutoMission);
            this.Controls.Add(this.MapInfoPanel);
            this.Controls.Add(this.BTN_ZoomOut);
            this.Controls.Add(this.BTN_ZoomIn);
            this.Controls.Add(this.WeatherPanel);
            this.Controls.Add(this.ITB_ChangeLoiterYaw);
            this.Controls.Add(this.ITB_ChangeLoiterRadius);
            this.Controls.Add(this.ITB_ChangeAltitude);
            this.Controls.Add(this.ITB_ChangeAirspeed);
            this.Controls.Add(this.ToolsPanel);
            this.Controls.Add(this.MainMap);
            this.DockText = "";
            this.Name = "DockMap";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.SerializationKey = "DockMap";
            this.Size = new System.Drawing.Size(1005, 615);
            this.MapPlanningToolsMenu.ResumeLayout(false);
            this.MapActionsMenu.ResumeLayout(false);
            this.ToolsPanel.ResumeLayout(false);
            this.WeatherPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.WeatherIcon)).EndInit();
            this.MapInfoPanel.ResumeLayout(false);
            this.MapInfoPanel.PerformLayout();
            this.FenceToolsPanel.ResumeLayout(false);
            this.RallyToolsPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
