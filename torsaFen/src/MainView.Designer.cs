using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;
using torsaFen.Forms.CustomControls;

namespace torsaFen
{
    partial class MainView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainView));
            TopMenuToolStrip = new DarkUI.Controls.DarkToolStrip();
            Menu_File = new ToolStripDropDownButton();
            planNewMissionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            loadMissionFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            importGeofenceFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            saveMissionToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exportMissionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            missionWizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            simpleLoiterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            Menu_View = new ToolStripDropDownButton();
            Menu_Map_Tools = new ToolStripDropDownButton();
            switchMapToolStripMenuItem = new ToolStripMenuItem();
            googleHybridToolStripMenuItem = new ToolStripMenuItem();
            hybridTerrainToolStripMenuItem = new ToolStripMenuItem();
            openStreetMapToolStripMenuItem = new ToolStripMenuItem();
            bingHybridMapToolStripMenuItem = new ToolStripMenuItem();
            cleanMapCacheToolStripMenuItem = new ToolStripMenuItem();
            navigateToToolStripMenuItem = new ToolStripMenuItem();
            Menu_Settings = new ToolStripDropDownButton();
            languageToolStripMenuItem = new ToolStripMenuItem();
            englishToolStripMenuItem = new ToolStripMenuItem();
            ukrainianToolStripMenuItem = new ToolStripMenuItem();
            EncryptionToolStripMenuItem = new ToolStripMenuItem();
            NoLogEncryptionToolStripMenuItem = new ToolStripMenuItem();
            LogEncryption1ToolStripMenuItem = new ToolStripMenuItem();
            LogEncryption2ToolStripMenuItem = new ToolStripMenuItem();
            BTN_DayNight = new System.Windows.Forms.ToolStripMenuItem();
            safetySettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            testCameraTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Tools = new ToolStripDropDownButton();
            downloadLogFilesToolStripMenuItem = new ToolStripMenuItem();
            LogKeyFilesToolStripMenuItem = new ToolStripMenuItem();
            CompassToolStripMenuItem = new ToolStripMenuItem();
            checkForUpdatesToolStripMenuItem = new ToolStripMenuItem();
            manageModulesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            BTN_Connect = new ToolStripButton();
            CMB_ConnectionDropDown = new ToolStripDropDownButton();
            BTN_syncDropDown = new ToolStripDropDownButton();
            BTN_Upload = new ToolStripMenuItem();
            BTN_Download = new ToolStripMenuItem();
            BTN_Cancel = new ToolStripMenuItem();
            BTN_FollowUAV = new ToolStripDropDownButton();
            BTN_NotFollow = new System.Windows.Forms.ToolStripMenuItem();
            BTN_UavOnBorder = new System.Windows.Forms.ToolStripMenuItem();
            BTN_UavInCenter = new System.Windows.Forms.ToolStripMenuItem();
            BTN_ShowDistances = new ToolStripButton();
            BTN_Fullscreen = new ToolStripButton();
            BTN_NetworkStatus = new ToolStripButton();
            BTN_TurnGPS_On_Off = new ToolStripButton();
            BT_refinePosition = new ToolStripButton();
            sQualityIndicator = new SignalQuality();
            sHealthIndicator = new SensorHealthControl();
            MissionWarning = new ToolStripButton();
            UrgencyToolStripDropDownButton = new ToolStripDropDownButton();
            disarmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            switchFanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            TS_Help = new ToolStripDropDownButton();
            userManualToolStripMenuItem = new ToolStripMenuItem();
            checkListToolStripMenuItem = new ToolStripMenuItem();
            BTN_Disarm = new ToolStripButton();
            fontSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            DockPanel = new DarkDockPanel();
            MainProgressBar = new ProgressBar();
            activeConnectionsContextMenu = new DarkContextMenu();
            var spacer = new ToolStripLabel();
            spacer.AutoSize = false;
            spacer.Width = 20;
            spacer.Margin = new System.Windows.Forms.Padding(0, 0, 10, 0);
            TopMenuToolStrip.SuspendLayout();
            SuspendLayout();
            // 
            // TopMenuToolStrip
            // 
            TopMenuToolStrip.AutoSize = false;
            TopMenuToolStrip.BackColor = Color.FromArgb(60, 63, 65);
            TopMenuToolStrip.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            TopMenuToolStrip.ForeColor = Color.FromArgb(220, 220, 220);
            TopMenuToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            TopMenuToolStrip.Items.AddRange(new ToolStripItem[] { Menu_File, Menu_View, Menu_Map_Tools, Menu_Settings, Menu_Tools, BTN_Connect, CMB_ConnectionDropDown, BTN_syncDropDown, BTN_FollowUAV, BTN_ShowDistances, BTN_Fullscreen, BTN_NetworkStatus, BTN_TurnGPS_On_Off, BT_refinePosition, sQualityIndicator, sHealthIndicator, MissionWarning, TS_Help, spacer, UrgencyToolStripDropDownButton});
            TopMenuToolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            TopMenuToolStrip.Location = new Point(0, 0);
            TopMenuToolStrip.Name = "TopMenuToolStrip";
            TopMenuToolStrip.Padding = new System.Windows.Forms.Padding(7, 0, 1, 0);
            TopMenuToolStrip.Size = new System.Drawing.Size(1720, 39);
            TopMenuToolStrip.TabIndex = 19;
            TopMenuToolStrip.Text = "darkToolStrip1";
            // 
            // Menu_File
            // 
            Menu_File.DisplayStyle = ToolStripItemDisplayStyle.Text;
            Menu_File.DropDownItems.AddRange(new ToolStripItem[] { planNewMissionToolStripMenuItem, loadMissionFromFileToolStripMenuItem, importGeofenceFromFileToolStripMenuItem, saveMissionToFileToolStripMenuItem, exportMissionToolStripMenuItem, missionWizardToolStripMenuItem });
            Menu_File.ForeColor = Color.FromArgb(220, 220, 220);
            Menu_File.ImageTransparentColor = Color.Magenta;
            Menu_File.Name = "Menu_File";
            Menu_File.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            Menu_File.Size = new System.Drawing.Size(61, 36);
            Menu_File.Text = "Flight";
            // 
            // planNewMissionToolStripMenuItem
            // 
            planNewMissionToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            planNewMissionToolStripMenuItem.Image = (Image)resources.GetObject("planNewMissionToolStripMenuItem.Image");
            planNewMissionToolStripMenuItem.Name = "planNewMissionToolStripMenuItem";
            planNewMissionToolStripMenuItem.ShortcutKeys = Keys.N | Keys.Control;
            planNewMissionToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
            planNewMissionToolStripMenuItem.Text = "Plan new mission";
            planNewMissionToolStripMenuItem.Click += planNewMissionToolStripMenuItem1_Click;
            // 
            // loadMissionFromFileToolStripMenuItem
            // 
            loadMissionFromFileToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            loadMissionFromFileToolStripMenuItem.Image = (Image)resources.GetObject("loadMissionFromFileToolStripMenuItem.Image");
            loadMissionFromFileToolStripMenuItem.Name = "loadMissionFromFileToolStripMenuItem";
            loadMissionFromFileToolStripMenuItem.ShortcutKeys = Keys.O | Keys.Control;
            loadMissionFromFileToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
            loadMissionFromFileToolStripMenuItem.Text = "Open mission from file";
            loadMissionFromFileToolStripMenuItem.Click += loadMissionFromFileToolStripMenuItem_Click;
            // 
            // importGeofenceFromFileToolStripMenuItem
            // 
            importGeofenceFromFileToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            importGeofenceFromFileToolStripMenuItem.Image = (Image)resources.GetObject("importGeofenceFromFileToolStripMenuItem.Image");
            importGeofenceFromFileToolStripMenuItem.Name = "importGeofenceFromFileToolStripMenuItem";
            importGeofenceFromFileToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
            importGeofenceFromFileToolStripMenuItem.Text = "Import geofence from file";
            importGeofenceFromFileToolStripMenuItem.Click += importGeofenceFromPlanFile;
            // 
            // saveMissionToFileToolStripMenuItem
            // 
            saveMissionToFileToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            saveMissionToFileToolStripMenuItem.Image = (Image)resources.GetObject("saveMissionToFileToolStripMenuItem.Image");
            saveMissionToFileToolStripMenuItem.Name = "saveMissionToFileToolStripMenuItem";
            saveMissionToFileToolStripMenuItem.ShortcutKeys = Keys.S | Keys.Control;
            saveMissionToFileToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
            saveMissionToFileToolStripMenuItem.Text = "Save mission to file";
            saveMissionToFileToolStripMenuItem.Click += saveMissionToFileToolStripMenuItem_Click;
            // 
            // exportMissionToolStripMenuItem
            // 
            exportMissionToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            exportMissionToolStripMenuItem.Image = (Image)resources.GetObject("exportMissionToolStripMenuItem.Image");
            exportMissionToolStripMenuItem.Name = "exportMissionToolStripMenuItem";
            exportMissionToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
            exportMissionToolStripMenuItem.Text = "Export mission csv";
            exportMissionToolStripMenuItem.Click += exportMissionToolStripMenuItem_Click;
            // 
            // missionWizardToolStripMenuItem
            // 
            missionWizardToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { simpleLoiterToolStripMenuItem });
            missionWizardToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            missionWizardToolStripMenuItem.Name = "missionWizardToolStripMenuItem";
            missionWizardToolStripMenuItem.Size = new System.Drawing.Size(278, 26);
            missionWizardToolStripMenuItem.Text = "Mission Wizard";
            // 
            // simpleLoiterToolStripMenuItem
            // 
            simpleLoiterToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            simpleLoiterToolStripMenuItem.Name = "simpleLoiterToolStripMenuItem";
            simpleLoiterToolStripMenuItem.Size = new System.Drawing.Size(172, 26);
            simpleLoiterToolStripMenuItem.Text = "Simple Loiter";
            simpleLoiterToolStripMenuItem.Click += simpleLoiterToolStripMenuItem_Click;
            // 
            // Menu_View
            // 
            Menu_View.DisplayStyle = ToolStripItemDisplayStyle.Text;
            Menu_View.ForeColor = Color.FromArgb(220, 220, 220);
            Menu_View.ImageTransparentColor = Color.Magenta;
            Menu_View.Name = "Menu_View";
            Menu_View.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            Menu_View.Size = new System.Drawing.Size(56, 36);
            Menu_View.Text = "View";
            // 
            // Menu_Map_Tools
            // 
            Menu_Map_Tools.DisplayStyle = ToolStripItemDisplayStyle.Text;
            Menu_Map_Tools.DropDownItems.AddRange(new ToolStripItem[] { switchMapToolStripMenuItem, cleanMapCacheToolStripMenuItem, navigateToToolStripMenuItem });
            Menu_Map_Tools.ForeColor = Color.FromArgb(220, 220, 220);
            Menu_Map_Tools.ImageTransparentColor = Color.Magenta;
            Menu_Map_Tools.Name = "Menu_Map_Tools";
            Menu_Map_Tools.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            Menu_Map_Tools.Size = new System.Drawing.Size(88, 36);
            Menu_Map_Tools.Text = "Map tools";
            // 
            // switchMapToolStripMenuItem
            // 
            switchMapToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { googleHybridToolStripMenuItem, hybridTerrainToolStripMenuItem, openStreetMapToolStripMenuItem, bingHybridMapToolStripMenuItem });
            switchMapToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            switchMapToolStripMenuItem.Image = (Image)resources.GetObject("switchMapToolStripMenuItem.Image");
            switchMapToolStripMenuItem.Name = "switchMapToolStripMenuItem";
            switchMapToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            switchMapToolStripMenuItem.Text = "Map provider";
            // 
            // googleHybridToolStripMenuItem
            // 
            googleHybridToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            googleHybridToolStripMenuItem.Image = (Image)resources.GetObject("googleHybridToolStripMenuItem.Image");
            googleHybridToolStripMenuItem.Name = "googleHybridToolStripMenuItem";
            googleHybridToolStripMenuItem.ShortcutKeys = Keys.D1 | Keys.Alt;
            googleHybridToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
            googleHybridToolStripMenuItem.Text = "Google Hybrid Map";
            googleHybridToolStripMenuItem.Click += googleHybridToolStripMenuItem_Click;
            // 
            // hybridTerrainToolStripMenuItem
            // 
            hybridTerrainToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            hybridTerrainToolStripMenuItem.Name = "hybridTerrainToolStripMenuItem";
            hybridTerrainToolStripMenuItem.ShortcutKeys = Keys.D2 | Keys.Alt;
            hybridTerrainToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
            hybridTerrainToolStripMenuItem.Text = "Google Terrain Map";
            hybridTerrainToolStripMenuItem.Click += hybridTerrainToolStripMenuItem_Click;
            // 
            // openStreetMapToolStripMenuItem
            // 
            openStreetMapToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            openStreetMapToolStripMenuItem.Name = "openStreetMapToolStripMenuItem";
            openStreetMapToolStripMenuItem.ShortcutKeys = Keys.D3 | Keys.Alt;
            openStreetMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
            openStreetMapToolStripMenuItem.Text = "Open Street Map";
            openStreetMapToolStripMenuItem.Click += openStreetMapToolStripMenuItem_Click;
            // 
            // bingHybridMapToolStripMenuItem
            // 
            bingHybridMapToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            bingHybridMapToolStripMenuItem.Name = "bingHybridMapToolStripMenuItem";
            bingHybridMapToolStripMenuItem.Size = new System.Drawing.Size(257, 26);
            bingHybridMapToolStripMenuItem.Text = "Bing Hybrid Map";
            bingHybridMapToolStripMenuItem.Click += bingHybridMapToolStripMenuItem_Click;
            // 
            // cleanMapCacheToolStripMenuItem
            // 
            cleanMapCacheToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            cleanMapCacheToolStripMenuItem.Name = "cleanMapCacheToolStripMenuItem";
            cleanMapCacheToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            cleanMapCacheToolStripMenuItem.Text = "Clean map cache";
            cleanMapCacheToolStripMenuItem.Click += cleanMapCacheToolStripMenuItem_Click;
            // 
            // navigateToToolStripMenuItem
            // 
            navigateToToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            navigateToToolStripMenuItem.Name = "navigateToToolStripMenuItem";
            navigateToToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            navigateToToolStripMenuItem.Text = "Navigate To";
            navigateToToolStripMenuItem.Click += navigateToToolStripMenuItem_Click;
            // 
            // Menu_Settings
            // 
            Menu_Settings.DisplayStyle = ToolStripItemDisplayStyle.Text;
            Menu_Settings.DropDownItems.AddRange(new ToolStripItem[] { languageToolStripMenuItem, BTN_DayNight, switchFanToolStripMenuItem, EncryptionToolStripMenuItem, safetySettingsToolStripMenuItem, testCameraTriggerToolStripMenuItem });
            Menu_Settings.ForeColor = Color.FromArgb(220, 220, 220);
            Menu_Settings.ImageTransparentColor = Color.Magenta;
            Menu_Settings.Name = "Menu_Settings";
            Menu_Settings.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            Menu_Settings.Size = new System.Drawing.Size(78, 36);
            Menu_Settings.Text = "Settings";
            // 
            // languageToolStripMenuItem
            // 
            languageToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { englishToolStripMenuItem, ukrainianToolStripMenuItem });
            languageToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            languageToolStripMenuItem.Image = (Image)resources.GetObject("languageToolStripMenuItem.Image");
            languageToolStripMenuItem.Name = "languageToolStripMenuItem";
            languageToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
            languageToolStripMenuItem.Text = "Language";
            // 
            // englishToolStripMenuItem
            // 
            englishToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            englishToolStripMenuItem.Name = "englishToolStripMenuItem";
            englishToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
            englishToolStripMenuItem.Text = "En-US";
            englishToolStripMenuItem.Click += englishToolStripMenuItem_Click;
            // 
            // ukrainianToolStripMenuItem
            // 
            ukrainianToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            ukrainianToolStripMenuItem.Name = "ukrainianToolStripMenuItem";
            ukrainianToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
            ukrainianToolStripMenuItem.Text = "Uk-UA";
            ukrainianToolStripMenuItem.Click += ukrainianToolStripMenuItem_Click;
            // 
            // BTN_DayNight
            // 
            BTN_DayNight.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_DayNight.Name = "BTN_DayNight";
            BTN_DayNight.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            BTN_DayNight.Size = new System.Drawing.Size(265, 24);
            BTN_DayNight.Text = "Day/Night";
            BTN_DayNight.Click += dayNightToolStripMenuItem_Click;
            // 
            // EncryptionToolStripMenuItem
            // 
            EncryptionToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { NoLogEncryptionToolStripMenuItem, LogEncryption1ToolStripMenuItem, LogEncryption2ToolStripMenuItem });
            EncryptionToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            EncryptionToolStripMenuItem.Image = (Image)resources.GetObject("EncryptionToolStripMenuItem.Image");
            EncryptionToolStripMenuItem.Name = "EncryptionToolStripMenuItem";
            EncryptionToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
            EncryptionToolStripMenuItem.Text = "Log Encryption";
            // 
            // NoLogEncryptionToolStripMenuItem
            // 
            NoLogEncryptionToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            NoLogEncryptionToolStripMenuItem.Name = "NoLogEncryptionToolStripMenuItem";
            NoLogEncryptionToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
            NoLogEncryptionToolStripMenuItem.Text = "No Log Encryption";
            NoLogEncryptionToolStripMenuItem.Click += NoLogEncryptionToolStripMenuItem_Click;
            // 
            // LogEncryption1ToolStripMenuItem
            // 
            LogEncryption1ToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            LogEncryption1ToolStripMenuItem.Name = "LogEncryption1ToolStripMenuItem";
            LogEncryption1ToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
            LogEncryption1ToolStripMenuItem.Text = "Log Encryption 1";
            LogEncryption1ToolStripMenuItem.Click += LogEncryption1ToolStripMenuItem_Click;
            // 
            // LogEncryption2ToolStripMenuItem
            // 
            LogEncryption2ToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            LogEncryption2ToolStripMenuItem.Name = "LogEncryption2ToolStripMenuItem";
            LogEncryption2ToolStripMenuItem.Size = new System.Drawing.Size(131, 26);
            LogEncryption2ToolStripMenuItem.Text = "Log Encryption 2";
            LogEncryption2ToolStripMenuItem.Click += LogEncryption2ToolStripMenuItem_Click;
            // 
            // safetySettingsToolStripMenuItem
            // 
            safetySettingsToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            safetySettingsToolStripMenuItem.Image = (Image)resources.GetObject("safetySettingsToolStripMenuItem.Image");
            safetySettingsToolStripMenuItem.Name = "safetySettingsToolStripMenuItem";
            safetySettingsToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
            safetySettingsToolStripMenuItem.Text = "Emergency actions";
            safetySettingsToolStripMenuItem.Click += safetySettingsToolStripMenuItem_Click;
            // 
            // testCameraTriggerToolStripMenuItem
            // 
            testCameraTriggerToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            testCameraTriggerToolStripMenuItem.Image = (Image)resources.GetObject("testCameraTriggerToolStripMenuItem.Image");
            testCameraTriggerToolStripMenuItem.Name = "testCameraTriggerToolStripMenuItem";
            testCameraTriggerToolStripMenuItem.ShortcutKeys = Keys.T | Keys.Control;
            testCameraTriggerToolStripMenuItem.Size = new System.Drawing.Size(260, 26);
            testCameraTriggerToolStripMenuItem.Text = "Test camera trigger";
            testCameraTriggerToolStripMenuItem.Click += testCameraTriggerToolStripMenuItem_Click;
            // 
            // Menu_Tools
            // 
            Menu_Tools.DisplayStyle = ToolStripItemDisplayStyle.Text;
            Menu_Tools.DropDownItems.AddRange(new ToolStripItem[] { downloadLogFilesToolStripMenuItem, LogKeyFilesToolStripMenuItem, checkForUpdatesToolStripMenuItem, manageModulesToolStripMenuItem, CompassToolStripMenuItem });
            Menu_Tools.ForeColor = Color.FromArgb(220, 220, 220);
            Menu_Tools.ImageTransparentColor = Color.Magenta;
            Menu_Tools.Name = "Menu_Tools";
            Menu_Tools.Size = new System.Drawing.Size(57, 36);
            Menu_Tools.Text = "Tools";
            // 
            // downloadLogFilesToolStripMenuItem
            // 
            downloadLogFilesToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            downloadLogFilesToolStripMenuItem.Image = (Image)resources.GetObject("downloadLogFilesToolStripMenuItem.Image");
            downloadLogFilesToolStripMenuItem.Name = "downloadLogFilesToolStripMenuItem";
            downloadLogFilesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            downloadLogFilesToolStripMenuItem.Text = "Download log files";
            downloadLogFilesToolStripMenuItem.Click += downloadLogFilesToolStripMenuItem_Click;
            // 
            // LogKeyFilesToolStripMenuItem
            // 
            LogKeyFilesToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            LogKeyFilesToolStripMenuItem.Image = (Image)resources.GetObject("LogKeyFilesToolStripMenuItem.Image");
            LogKeyFilesToolStripMenuItem.Name = "LogKeyFilesToolStripMenuItem";
            LogKeyFilesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            LogKeyFilesToolStripMenuItem.Text = "Logs/Keys Folder";
            LogKeyFilesToolStripMenuItem.Click += LogKeyFilesToolStripMenuItem_Click;
            // 
            // CompassToolStripMenuItem
            // 
            CompassToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            CompassToolStripMenuItem.Image = (Image)resources.GetObject("CompassToolStripMenuItem.Image");
            CompassToolStripMenuItem.Name = "CompassToolStripMenuItem";
            CompassToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            CompassToolStripMenuItem.Text = "Test Tool Research Compass";
            CompassToolStripMenuItem.Click += CompassToolStripMenuItem_Click;
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            checkForUpdatesToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            checkForUpdatesToolStripMenuItem.Text = "Check for updates";
            checkForUpdatesToolStripMenuItem.Click += checkForUpdatesToolStripMenuItem_Click;
            // 
            // manageModulesToolStripMenuItem
            // 
            manageModulesToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            manageModulesToolStripMenuItem.Name = "manageModulesToolStripMenuItem";
            manageModulesToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            manageModulesToolStripMenuItem.Text = "Manage extensions";
            manageModulesToolStripMenuItem.Click += manageModulesToolStripMenuItem_Click;
            // 
            // BTN_Connect
            // 
            BTN_Connect.Alignment = ToolStripItemAlignment.Right;
            BTN_Connect.DisplayStyle = ToolStripItemDisplayStyle.Text;
            BTN_Connect.Font = new Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_Connect.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_Connect.ImageTransparentColor = Color.Magenta;
            BTN_Connect.Margin = new System.Windows.Forms.Padding(7, 1, 7, 2);
            BTN_Connect.Name = "BTN_Connect";
            BTN_Connect.Overflow = ToolStripItemOverflow.Never;
            BTN_Connect.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            BTN_Connect.RightToLeftAutoMirrorImage = true;
            BTN_Connect.Size = new System.Drawing.Size(85, 36);
            BTN_Connect.Text = "Connect";
            BTN_Connect.Click += BTN_Connect_Click;
            // 
            // CMB_ConnectionDropDown
            // 
            CMB_ConnectionDropDown.Alignment = ToolStripItemAlignment.Right;
            CMB_ConnectionDropDown.DisplayStyle = ToolStripItemDisplayStyle.Text;
            CMB_ConnectionDropDown.Font = new Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            CMB_ConnectionDropDown.ForeColor = Color.FromArgb(220, 220, 220);
            CMB_ConnectionDropDown.ImageScaling = ToolStripItemImageScaling.None;
            CMB_ConnectionDropDown.ImageTransparentColor = Color.Magenta;
            CMB_ConnectionDropDown.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            CMB_ConnectionDropDown.Name = "CMB_ConnectionDropDown";
            CMB_ConnectionDropDown.Size = new System.Drawing.Size(67, 36);
            CMB_ConnectionDropDown.Text = "AUTO";
            // 
            // BTN_syncDropDown
            // 
            BTN_syncDropDown.Alignment = ToolStripItemAlignment.Right;
            BTN_syncDropDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_syncDropDown.DropDownItems.AddRange(new ToolStripItem[] { BTN_Upload, BTN_Download, BTN_Cancel });
            BTN_syncDropDown.Font = new Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BTN_syncDropDown.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_syncDropDown.Image = Properties.Resources.sync_b;
            BTN_syncDropDown.ImageScaling = ToolStripItemImageScaling.None;
            BTN_syncDropDown.ImageTransparentColor = Color.Magenta;
            BTN_syncDropDown.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_syncDropDown.Name = "BTN_syncDropDown";
            BTN_syncDropDown.Size = new System.Drawing.Size(36, 36);
            BTN_syncDropDown.Text = "Sync";
            // 
            // BTN_Upload
            // 
            BTN_Upload.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_Upload.Name = "BTN_Upload";
            BTN_Upload.ShortcutKeys = Keys.U | Keys.Shift | Keys.Control;
            BTN_Upload.Size = new System.Drawing.Size(302, 26);
            BTN_Upload.Text = "Upload mission";
            BTN_Upload.Click += BTN_Upload_Click;
            // 
            // BTN_Download
            // 
            BTN_Download.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_Download.Name = "BTN_Download";
            BTN_Download.ShortcutKeys = Keys.D | Keys.Shift | Keys.Control;
            BTN_Download.Size = new System.Drawing.Size(302, 26);
            BTN_Download.Text = "Download mission";
            BTN_Download.Click += BTN_Download_Click;
            // 
            // BTN_Cancel
            // 
            BTN_Cancel.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_Cancel.Name = "BTN_Cancel";
            BTN_Cancel.ShortcutKeys = Keys.C | Keys.Shift | Keys.Control;
            BTN_Cancel.Size = new System.Drawing.Size(302, 26);
            BTN_Cancel.Text = "Cancel";
            BTN_Cancel.Click += BTN_Cancel_Click;
            // 
            // BTN_FollowUAV
            // 
            BTN_FollowUAV.Alignment = ToolStripItemAlignment.Right;
            BTN_FollowUAV.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_FollowUAV.DropDownItems.AddRange(new ToolStripItem[] { BTN_NotFollow, BTN_UavOnBorder, BTN_UavInCenter });
            BTN_FollowUAV.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_FollowUAV.Image = Properties.Resources.folowDisabled;
            BTN_FollowUAV.ImageScaling = ToolStripItemImageScaling.None;
            BTN_FollowUAV.ImageTransparentColor = Color.Magenta;
            BTN_FollowUAV.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_FollowUAV.Name = "BTN_FollowUAV";
            BTN_FollowUAV.Size = new System.Drawing.Size(36, 36);
            BTN_FollowUAV.Text = "Follow UAV";
            BTN_FollowUAV.ToolTipText = "Follow UAV";
            // 
            // BTN_NotFollow
            // 
            BTN_NotFollow.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_NotFollow.Name = "BTN_NotFollow";
            BTN_NotFollow.ShortcutKeys = Keys.U | Keys.Alt | Keys.Control;
            BTN_NotFollow.Size = new System.Drawing.Size(271, 26);
            BTN_NotFollow.Text = "✅ Not follow";
            BTN_NotFollow.Click += ToggleFollowUAV;
            // 
            // BTN_UavOnBorder
            // 
            BTN_UavOnBorder.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_UavOnBorder.Name = "BTN_UavOnBorder";
            BTN_UavOnBorder.ShortcutKeys = Keys.D | Keys.Alt | Keys.Control;
            BTN_UavOnBorder.Size = new System.Drawing.Size(271, 26);
            BTN_UavOnBorder.Text = "Catch at border";
            BTN_UavOnBorder.Click += ToggleFollowUAV;
            // 
            // BTN_UavInCenter
            // 
            BTN_UavInCenter.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_UavInCenter.Name = "BTN_UavInCenter";
            BTN_UavInCenter.ShortcutKeys = Keys.C | Keys.Alt | Keys.Control;
            BTN_UavInCenter.Size = new System.Drawing.Size(271, 26);
            BTN_UavInCenter.Text = "UAV in center";
            BTN_UavInCenter.Click += ToggleFollowUAV;
            // 
            // BTN_ShowDistances
            // 
            BTN_ShowDistances.Alignment = ToolStripItemAlignment.Right;
            BTN_ShowDistances.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_ShowDistances.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_ShowDistances.Image = Properties.Resources.ruler;
            BTN_ShowDistances.ImageScaling = ToolStripItemImageScaling.None;
            BTN_ShowDistances.ImageTransparentColor = Color.Magenta;
            BTN_ShowDistances.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_ShowDistances.Name = "BTN_ShowDistances";
            BTN_ShowDistances.Size = new System.Drawing.Size(29, 36);
            BTN_ShowDistances.Text = "Show Distances";
            BTN_ShowDistances.ToolTipText = "Show/Hide distances between waypoints";
            // 
            // BTN_Fullscreen
            // 
            BTN_Fullscreen.Alignment = ToolStripItemAlignment.Right;
            BTN_Fullscreen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_Fullscreen.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_Fullscreen.Image = Properties.Resources.droneSize;
            BTN_Fullscreen.ImageScaling = ToolStripItemImageScaling.None;
            BTN_Fullscreen.ImageTransparentColor = Color.Magenta;
            BTN_Fullscreen.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_Fullscreen.Name = "BTN_Fullscreen";
            BTN_Fullscreen.Size = new System.Drawing.Size(29, 36);
            BTN_Fullscreen.Text = "Toggle Fullscreen";
            BTN_Fullscreen.ToolTipText = "Toggle fullscreen";
            // 
            // BTN_NetworkStatus
            // 
            BTN_NetworkStatus.Alignment = ToolStripItemAlignment.Right;
            BTN_NetworkStatus.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_NetworkStatus.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_NetworkStatus.Image = Properties.Resources.offline;
            BTN_NetworkStatus.ImageScaling = ToolStripItemImageScaling.None;
            BTN_NetworkStatus.ImageTransparentColor = Color.Magenta;
            BTN_NetworkStatus.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_NetworkStatus.Name = "BTN_NetworkStatus";
            BTN_NetworkStatus.Size = new System.Drawing.Size(29, 36);
            BTN_NetworkStatus.Text = "Internet Status";
            BTN_NetworkStatus.ToolTipText = "Internet status";
            // 
            // BTN_TurnGPS_On_Off
            // 
            BTN_TurnGPS_On_Off.Alignment = ToolStripItemAlignment.Right;
            BTN_TurnGPS_On_Off.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_TurnGPS_On_Off.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_TurnGPS_On_Off.Image = Properties.Resources.gps_off;
            BTN_TurnGPS_On_Off.ImageScaling = ToolStripItemImageScaling.None;
            BTN_TurnGPS_On_Off.ImageTransparentColor = Color.Magenta;
            BTN_TurnGPS_On_Off.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_TurnGPS_On_Off.Name = "BTN_TurnGPS_On_Off";
            BTN_TurnGPS_On_Off.Size = new System.Drawing.Size(29, 36);
            BTN_TurnGPS_On_Off.Text = "GPS on/off";
            BTN_TurnGPS_On_Off.ToolTipText = "GPS on/off";
            // 
            // BT_refinePosition
            // 
            BT_refinePosition.Alignment = ToolStripItemAlignment.Right;
            BT_refinePosition.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BT_refinePosition.ForeColor = Color.FromArgb(220, 220, 220);
            BT_refinePosition.Image = Properties.Resources.plus;
            BT_refinePosition.ImageScaling = ToolStripItemImageScaling.None;
            BT_refinePosition.ImageTransparentColor = Color.Magenta;
            BT_refinePosition.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BT_refinePosition.Name = "BT_refinePosition";
            BT_refinePosition.Size = new System.Drawing.Size(29, 36);
            BT_refinePosition.Text = "Refine Position";
            BT_refinePosition.ToolTipText = "Refine Position";
            BT_refinePosition.Click += toolStripButton1_Click;
            // 
            // sQualityIndicator
            // 
            sQualityIndicator.Alignment = ToolStripItemAlignment.Right;
            sQualityIndicator.AutoSize = false;
            sQualityIndicator.ForeColor = Color.FromArgb(220, 220, 220);
            sQualityIndicator.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            sQualityIndicator.Name = "sQualityIndicator";
            sQualityIndicator.Size = new System.Drawing.Size(95, 29);
            sQualityIndicator.ToolTipText = "Signal quality indicator";
            // 
            // sHealthIndicator
            // 
            sHealthIndicator.AccelEnabled = false;
            sHealthIndicator.AccelHealth = false;
            sHealthIndicator.Alignment = ToolStripItemAlignment.Right;
            sHealthIndicator.AutoSize = false;
            sHealthIndicator.BaroEnabled = false;
            sHealthIndicator.BaroHealth = false;
            sHealthIndicator.CompassEnabled = false;
            sHealthIndicator.CompassHealth = false;
            sHealthIndicator.ForeColor = Color.FromArgb(220, 220, 220);
            sHealthIndicator.GyroEnabled = false;
            sHealthIndicator.GyroHealth = false;
            sHealthIndicator.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            sHealthIndicator.Name = "sHealthIndicator";
            sHealthIndicator.Size = new System.Drawing.Size(100, 29);
            sHealthIndicator.ToolTipText = "Sensors health indicator";
            // 
            // MissionWarning
            // 
            MissionWarning.Alignment = ToolStripItemAlignment.Right;
            MissionWarning.DisplayStyle = ToolStripItemDisplayStyle.Text;
            MissionWarning.Font = new Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            MissionWarning.ForeColor = Color.FromArgb(220, 220, 220);
            MissionWarning.ImageTransparentColor = Color.Magenta;
            MissionWarning.Margin = new System.Windows.Forms.Padding(0, 1, 7, 2);
            MissionWarning.Name = "MissionWarning";
            MissionWarning.Size = new System.Drawing.Size(153, 36);
            MissionWarning.Text = "UPLOAD MISSION";
            MissionWarning.Visible = false;
            MissionWarning.Click += BTN_Upload_Click;
            // 
            // UrgencyToolStripDropDownButton
            // 
            UrgencyToolStripDropDownButton.BackColor = Color.Black;
            UrgencyToolStripDropDownButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            UrgencyToolStripDropDownButton.DropDownItems.AddRange(new ToolStripItem[] { disarmToolStripMenuItem });
            UrgencyToolStripDropDownButton.Font = new Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            UrgencyToolStripDropDownButton.ForeColor = Color.Orange;
            UrgencyToolStripDropDownButton.ImageTransparentColor = Color.Transparent;
            UrgencyToolStripDropDownButton.Name = "UrgencyToolStripDropDownButton";
            UrgencyToolStripDropDownButton.Size = new System.Drawing.Size(102, 36);
            UrgencyToolStripDropDownButton.Text = "Urgency";
            UrgencyToolStripDropDownButton.ToolTipText = "Urgent Actions";
            // 
            // disarmToolStripMenuItem
            // 
            disarmToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            disarmToolStripMenuItem.Image = Properties.Resources.no_stopping;
            disarmToolStripMenuItem.Name = "disarmToolStripMenuItem";
            disarmToolStripMenuItem.Size = new System.Drawing.Size(225, 26);
            disarmToolStripMenuItem.Text = "Urgent Disarm";
            // 
            // switchFanToolStripMenuItem
            // 
            switchFanToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            switchFanToolStripMenuItem.Image = Properties.Resources.fan_black_23;
            switchFanToolStripMenuItem.Name = "switchFanToolStripMenuItem";
            switchFanToolStripMenuItem.Size = new System.Drawing.Size(225, 26);
            switchFanToolStripMenuItem.Text = "Switch Fan";
            // 
            // TS_Help
            // 
            TS_Help.DisplayStyle = ToolStripItemDisplayStyle.Text;
            TS_Help.DropDownItems.AddRange(new ToolStripItem[] { userManualToolStripMenuItem, checkListToolStripMenuItem });
            TS_Help.ForeColor = Color.FromArgb(220, 220, 220);
            TS_Help.ImageTransparentColor = Color.Magenta;
            TS_Help.Name = "TS_Help";
            TS_Help.Size = new System.Drawing.Size(51, 36);
            TS_Help.Text = "Help";
            // 
            // userManualToolStripMenuItem
            // 
            userManualToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            userManualToolStripMenuItem.Image = (Image)resources.GetObject("userManualToolStripMenuItem.Image");
            userManualToolStripMenuItem.Name = "userManualToolStripMenuItem";
            userManualToolStripMenuItem.ShortcutKeys = Keys.F1;
            userManualToolStripMenuItem.Size = new System.Drawing.Size(194, 26);
            userManualToolStripMenuItem.Text = "User manual";
            userManualToolStripMenuItem.ToolTipText = "Opens user manual";
            userManualToolStripMenuItem.Click += userManualToolStripMenuItem_Click;
            // 
            // checkListToolStripMenuItem
            // 
            checkListToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            checkListToolStripMenuItem.Name = "checkListToolStripMenuItem";
            checkListToolStripMenuItem.Size = new System.Drawing.Size(194, 26);
            checkListToolStripMenuItem.Text = "Check List";
            checkListToolStripMenuItem.Click += checkListToolStripMenuItem_Click;
            // 
            // BTN_Disarm
            // 
            BTN_Disarm.Alignment = ToolStripItemAlignment.Right;
            BTN_Disarm.DisplayStyle = ToolStripItemDisplayStyle.Image;
            BTN_Disarm.ForeColor = Color.FromArgb(220, 220, 220);
            BTN_Disarm.Image = Properties.Resources.no_stopping;
            BTN_Disarm.ImageScaling = ToolStripItemImageScaling.None;
            BTN_Disarm.ImageTransparentColor = Color.Magenta;
            BTN_Disarm.Margin = new System.Windows.Forms.Padding(7, 1, 0, 2);
            BTN_Disarm.Name = "BTN_Disarm";
            BTN_Disarm.Size = new System.Drawing.Size(29, 36);
            BTN_Disarm.Text = "Emergency DISARM";
            BTN_Disarm.ToolTipText = "Emergency DISARM";
            // 
            // fontSizeToolStripMenuItem
            // 
            fontSizeToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            fontSizeToolStripMenuItem.Name = "fontSizeToolStripMenuItem";
            fontSizeToolStripMenuItem.Size = new System.Drawing.Size(156, 26);
            fontSizeToolStripMenuItem.Text = "Font Size";
            fontSizeToolStripMenuItem.Click += fontSizeToolStripMenuItem_Click;
            // 
            // DockPanel
            // 
            DockPanel.BackColor = Color.FromArgb(60, 63, 65);
            DockPanel.Dock = DockStyle.Fill;
            DockPanel.Location = new Point(0, 0);
            DockPanel.Margin = new System.Windows.Forms.Padding(4);
            DockPanel.Name = "DockPanel";
            DockPanel.Padding = new System.Windows.Forms.Padding(3, 44, 3, 2);
            DockPanel.Size = new System.Drawing.Size(1720, 903);
            DockPanel.TabIndex = 16;
            // 
            // MainProgressBar
            // 
            MainProgressBar.BackColor = Color.FromArgb(60, 63, 65);
            MainProgressBar.Dock = DockStyle.Top;
            MainProgressBar.Location = new Point(0, 39);
            MainProgressBar.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            MainProgressBar.Name = "MainProgressBar";
            MainProgressBar.Size = new System.Drawing.Size(1720, 4);
            MainProgressBar.TabIndex = 20;
            MainProgressBar.Visible = false;
            // 
            // activeConnectionsContextMenu
            // 
            activeConnectionsContextMenu.BackColor = Color.FromArgb(60, 63, 65);
            activeConnectionsContextMenu.ForeColor = Color.FromArgb(220, 220, 220);
            activeConnectionsContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            activeConnectionsContextMenu.Name = "activeConnectionsContextMenu";
            activeConnectionsContextMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // MainView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1720, 903);
            Controls.Add(MainProgressBar);
            Controls.Add(TopMenuToolStrip);
            Controls.Add(DockPanel);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(4);
            MinimumSize = new System.Drawing.Size(1358, 836);
            Name = "MainView";
            Text = MainFormTitle;
            FormClosing += MainView_FormClosing;
            FormClosed += MainView_FormClosed;
            TopMenuToolStrip.ResumeLayout(false);
            TopMenuToolStrip.PerformLayout();
            ResumeLayout(false);
        }

        public void RegisterHotkeyHandler(IHotkeyHandler handler)
        {
            if (!hotkeyHandlers.Contains(handler))
                hotkeyHandlers.Add(handler);
        }

        public void UnregisterHotkeyHandler(IHotkeyHandler handler)
        {
            hotkeyHandlers.Remove(handler);
        }
        #endregion

        public DarkDockPanel DockPanel;
        private ToolStripDropDownButton Menu_File;
        private ToolStripMenuItem planNewMissionToolStripMenuItem;
        private ToolStripMenuItem loadMissionFromFileToolStripMenuItem;
        private ToolStripMenuItem importGeofenceFromFileToolStripMenuItem;
        private ToolStripMenuItem saveMissionToFileToolStripMenuItem;
        private ToolStripDropDownButton Menu_Map_Tools;
        private ToolStripDropDownButton Menu_View;
        private ToolStripDropDownButton Menu_Settings;
        private ToolStripButton BTN_Connect;
        private ToolStripDropDownButton CMB_ConnectionDropDown;
        private ToolStripDropDownButton BTN_syncDropDown;
        public ToolStripMenuItem BTN_Upload;
        private ToolStripMenuItem BTN_Download;
        private ToolStripMenuItem BTN_Cancel;
        public DarkToolStrip TopMenuToolStrip;
        private ToolStripMenuItem switchMapToolStripMenuItem;
        private ToolStripMenuItem safetySettingsToolStripMenuItem;
        public ToolStripDropDownButton BTN_FollowUAV;
        public ToolStripMenuItem BTN_NotFollow;
        private ToolStripMenuItem BTN_UavOnBorder;
        private ToolStripMenuItem BTN_UavInCenter;
        public ToolStripButton MissionWarning;
        public ToolStripButton BTN_ShowDistances;
        public ToolStripButton BTN_Fullscreen;
        private ToolStripMenuItem exportMissionToolStripMenuItem;
        private ToolStripButton BTN_NetworkStatus;
        public ToolStripButton BTN_Disarm;
        public ToolStripButton BTN_TurnGPS_On_Off;
        private SignalQuality sQualityIndicator;
        private SensorHealthControl sHealthIndicator;
        private ToolStripDropDownButton Menu_Tools;
        private ToolStripMenuItem downloadLogFilesToolStripMenuItem;
        private ToolStripMenuItem LogKeyFilesToolStripMenuItem;
        private ToolStripMenuItem CompassToolStripMenuItem;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem googleHybridToolStripMenuItem;
        private ToolStripMenuItem hybridTerrainToolStripMenuItem;
        private ToolStripMenuItem openStreetMapToolStripMenuItem;
        private ToolStripMenuItem cleanMapCacheToolStripMenuItem;
        private ToolStripMenuItem testCameraTriggerToolStripMenuItem;
        public ProgressBar MainProgressBar;
        private ToolStripMenuItem manageModulesToolStripMenuItem;
        private ToolStripDropDownButton TS_Help;
        private ToolStripMenuItem userManualToolStripMenuItem;
        private DarkContextMenu activeConnectionsContextMenu;
        private ToolStripMenuItem languageToolStripMenuItem;
        private ToolStripMenuItem englishToolStripMenuItem;
        private ToolStripMenuItem ukrainianToolStripMenuItem;
        private ToolStripMenuItem EncryptionToolStripMenuItem;
        private ToolStripMenuItem NoLogEncryptionToolStripMenuItem;
        private ToolStripMenuItem LogEncryption1ToolStripMenuItem;
        private ToolStripMenuItem LogEncryption2ToolStripMenuItem;
        private ToolStripMenuItem checkListToolStripMenuItem;
        private ToolStripMenuItem missionWizardToolStripMenuItem;
        private ToolStripMenuItem simpleLoiterToolStripMenuItem;
        public ToolStripButton BT_refinePosition;
        private ToolStripMenuItem fontSizeToolStripMenuItem;
        private ToolStripMenuItem bingHybridMapToolStripMenuItem;
        private ToolStripMenuItem navigateToToolStripMenuItem;
        private ToolStripDropDownButton UrgencyToolStripDropDownButton;
        private ToolStripMenuItem BTN_DayNight;
        private ToolStripMenuItem disarmToolStripMenuItem;
        private ToolStripMenuItem switchFanToolStripMenuItem;

        #region Final Sets
        private readonly List<IHotkeyHandler> hotkeyHandlers = new List<IHotkeyHandler>();
        #endregion
        

    }

    

}
