namespace torsaFen.Forms.Docking
{
    partial class DockTelemetry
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        { 
            this.TelemetryGrid = new System.Windows.Forms.TableLayoutPanel();
            this.darkContextMenu1 = new DarkUI.Controls.DarkContextMenu();
            this.changeColumnRowCountToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TM9 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM8 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM7 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM6 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM5 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM4 = new torsaFen.Forms.CustomControls.TelemetryModule("VehicleBatteryCurrent");
            this.TM3 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM2 = new torsaFen.Forms.CustomControls.TelemetryModule("");
            this.TM1 = new torsaFen.Forms.CustomControls.TelemetryModule("VehicleGroundSpeed");
            this.ModeStatusGrid = new System.Windows.Forms.TableLayoutPanel();
            this.isArmed_Label = new System.Windows.Forms.Label();
            this.ModeStatus2 = new System.Windows.Forms.Label();
            this.ModeStatus1 = new System.Windows.Forms.Label();
            this.ChangeModeMenu = new DarkUI.Controls.DarkContextMenu();
            this.ChangeVTOL_Mode = new DarkUI.Controls.DarkContextMenu();
            this.multirotorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fixedWingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TelemetryGrid.SuspendLayout();
            this.darkContextMenu1.SuspendLayout();
            this.ModeStatusGrid.SuspendLayout();
            this.ChangeVTOL_Mode.SuspendLayout();
            this.SuspendLayout();
            // 
            // TelemetryGrid
            // 
            this.TelemetryGrid.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.TelemetryGrid.ColumnCount = 3;
            this.TelemetryGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TelemetryGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TelemetryGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 96F));
            this.TelemetryGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 94F));
            this.TelemetryGrid.ContextMenuStrip = this.darkContextMenu1;
            this.TelemetryGrid.Controls.Add(this.TM9, 0, 2);
            this.TelemetryGrid.Controls.Add(this.TM8, 3, 1);
            this.TelemetryGrid.Controls.Add(this.TM7, 2, 1);
            this.TelemetryGrid.Controls.Add(this.TM6, 1, 1);
            this.TelemetryGrid.Controls.Add(this.TM5, 0, 1);
            this.TelemetryGrid.Controls.Add(this.TM4, 3, 0);
            this.TelemetryGrid.Controls.Add(this.TM3, 2, 0);
            this.TelemetryGrid.Controls.Add(this.TM2, 1, 0);
            this.TelemetryGrid.Controls.Add(this.TM1, 0, 0);
            this.TelemetryGrid.Dock = System.Windows.Forms.DockStyle.Top;
            this.TelemetryGrid.Location = new System.Drawing.Point(0, 50);
            this.TelemetryGrid.Name = "TelemetryGrid";
            this.TelemetryGrid.RowCount = 3;
            this.TelemetryGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 53.57143F));
            this.TelemetryGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 46.42857F));
            this.TelemetryGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 65F));
            this.TelemetryGrid.Size = new System.Drawing.Size(306, 217);
            this.TelemetryGrid.TabIndex = 17;
            // 
            // darkContextMenu1
            // 
            this.darkContextMenu1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.darkContextMenu1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkContextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeColumnRowCountToolStripMenuItem});
            this.darkContextMenu1.Name = "darkContextMenu1";
            this.darkContextMenu1.Size = new System.Drawing.Size(226, 26);
            // 
            // changeColumnRowCountToolStripMenuItem
            // 
            this.changeColumnRowCountToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.changeColumnRowCountToolStripMenuItem.Name = "changeColumnRowCountToolStripMenuItem";
            this.changeColumnRowCountToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.changeColumnRowCountToolStripMenuItem.Text = "Change Column/Row Count";
            this.changeColumnRowCountToolStripMenuItem.Click += new System.EventHandler(this.changeColumnRowCountToolStripMenuItem_Click);
            // 
            // TM9
            // 
            this.TM9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM9.Location = new System.Drawing.Point(211, 152);
            this.TM9.Margin = new System.Windows.Forms.Padding(1);
            this.TM9.Name = "TM9";
            this.TM9.Number = "N/A";
            this.TM9.Padding = new System.Windows.Forms.Padding(2);
            this.TM9.Size = new System.Drawing.Size(94, 64);
            this.TM9.TabIndex = 8;
            // 
            // TM8
            // 
            this.TM8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM8.Location = new System.Drawing.Point(106, 152);
            this.TM8.Margin = new System.Windows.Forms.Padding(1);
            this.TM8.Name = "TM8";
            this.TM8.Number = "N/A";
            this.TM8.Padding = new System.Windows.Forms.Padding(2);
            this.TM8.Size = new System.Drawing.Size(103, 64);
            this.TM8.TabIndex = 7;
            // 
            // TM7
            // 
            this.TM7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM7.Location = new System.Drawing.Point(1, 152);
            this.TM7.Margin = new System.Windows.Forms.Padding(1);
            this.TM7.Name = "TM7";
            this.TM7.Number = "N/A";
            this.TM7.Padding = new System.Windows.Forms.Padding(2);
            this.TM7.Size = new System.Drawing.Size(103, 64);
            this.TM7.TabIndex = 6;
            // 
            // TM6
            // 
            this.TM6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM6.Location = new System.Drawing.Point(211, 82);
            this.TM6.Margin = new System.Windows.Forms.Padding(1);
            this.TM6.Name = "TM6";
            this.TM6.Number = "N/A";
            this.TM6.Padding = new System.Windows.Forms.Padding(2);
            this.TM6.Size = new System.Drawing.Size(94, 68);
            this.TM6.TabIndex = 5;
            // 
            // TM5
            // 
            this.TM5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM5.Location = new System.Drawing.Point(106, 82);
            this.TM5.Margin = new System.Windows.Forms.Padding(1);
            this.TM5.Name = "TM5";
            this.TM5.Number = "N/A";
            this.TM5.Padding = new System.Windows.Forms.Padding(2);
            this.TM5.Size = new System.Drawing.Size(103, 68);
            this.TM5.TabIndex = 4;
            // 
            // TM4
            // 
            this.TM4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM4.Location = new System.Drawing.Point(1, 82);
            this.TM4.Margin = new System.Windows.Forms.Padding(1);
            this.TM4.Name = "TM4";
            this.TM4.Number = "N/A";
            this.TM4.Padding = new System.Windows.Forms.Padding(2);
            this.TM4.Size = new System.Drawing.Size(103, 68);
            this.TM4.TabIndex = 3;
            // 
            // TM3
            // 
            this.TM3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM3.Location = new System.Drawing.Point(211, 1);
            this.TM3.Margin = new System.Windows.Forms.Padding(1);
            this.TM3.Name = "TM3";
            this.TM3.Number = "N/A";
            this.TM3.Padding = new System.Windows.Forms.Padding(2);
            this.TM3.Size = new System.Drawing.Size(94, 79);
            this.TM3.TabIndex = 2;
            // 
            // TM2
            // 
            this.TM2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM2.Location = new System.Drawing.Point(106, 1);
            this.TM2.Margin = new System.Windows.Forms.Padding(1);
            this.TM2.Name = "TM2";
            this.TM2.Number = "N/A";
            this.TM2.Padding = new System.Windows.Forms.Padding(2);
            this.TM2.Size = new System.Drawing.Size(103, 79);
            this.TM2.TabIndex = 1;
            // 
            // TM1
            // 
            this.TM1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TM1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TM1.Location = new System.Drawing.Point(1, 1);
            this.TM1.Margin = new System.Windows.Forms.Padding(1);
            this.TM1.Name = "TM1";
            this.TM1.Number = "N/A";
            this.TM1.Padding = new System.Windows.Forms.Padding(2);
            this.TM1.Size = new System.Drawing.Size(103, 79);
            this.TM1.TabIndex = 0;
            // 
            // ModeStatusGrid
            // 
            this.ModeStatusGrid.ColumnCount = 3;
            this.ModeStatusGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 41.5F));
            this.ModeStatusGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 58.5F));
            this.ModeStatusGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.ModeStatusGrid.Controls.Add(this.isArmed_Label, 1, 0);
            this.ModeStatusGrid.Controls.Add(this.ModeStatus2, 2, 0);
            this.ModeStatusGrid.Controls.Add(this.ModeStatus1, 0, 0);
            this.ModeStatusGrid.Dock = System.Windows.Forms.DockStyle.Top;
            this.ModeStatusGrid.Location = new System.Drawing.Point(0, 20);
            this.ModeStatusGrid.Name = "ModeStatusGrid";
            this.ModeStatusGrid.RowCount = 1;
            this.ModeStatusGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ModeStatusGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ModeStatusGrid.Size = new System.Drawing.Size(306, 30);
            this.ModeStatusGrid.TabIndex = 20;
            // 
            // isArmed_Label
            // 
            this.isArmed_Label.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isArmed_Label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isArmed_Label.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Bold);
            this.isArmed_Label.Location = new System.Drawing.Point(90, 1);
            this.isArmed_Label.Margin = new System.Windows.Forms.Padding(1);
            this.isArmed_Label.Name = "isArmed_Label";
            this.isArmed_Label.Padding = new System.Windows.Forms.Padding(2);
            this.isArmed_Label.Size = new System.Drawing.Size(124, 28);
            this.isArmed_Label.TabIndex = 8;
            this.isArmed_Label.Text = "DISARMED";
            this.isArmed_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ModeStatus2
            // 
            this.ModeStatus2.AutoSize = true;
            this.ModeStatus2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ModeStatus2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModeStatus2.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Bold);
            this.ModeStatus2.Location = new System.Drawing.Point(216, 1);
            this.ModeStatus2.Margin = new System.Windows.Forms.Padding(1);
            this.ModeStatus2.Name = "ModeStatus2";
            this.ModeStatus2.Padding = new System.Windows.Forms.Padding(2);
            this.ModeStatus2.Size = new System.Drawing.Size(89, 28);
            this.ModeStatus2.TabIndex = 2;
            this.ModeStatus2.Text = "MODE";
            this.ModeStatus2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ModeStatus1
            // 
            this.ModeStatus1.AutoSize = true;
            this.ModeStatus1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ModeStatus1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModeStatus1.Font = new System.Drawing.Font("Calibri", 11F, System.Drawing.FontStyle.Bold);
            this.ModeStatus1.Location = new System.Drawing.Point(1, 1);
            this.ModeStatus1.Margin = new System.Windows.Forms.Padding(1);
            this.ModeStatus1.Name = "ModeStatus1";
            this.ModeStatus1.Padding = new System.Windows.Forms.Padding(2);
            this.ModeStatus1.Size = new System.Drawing.Size(87, 28);
            this.ModeStatus1.TabIndex = 0;
            this.ModeStatus1.Text = "MODE";
            this.ModeStatus1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ChangeModeMenu
            // 
            this.ChangeModeMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.ChangeModeMenu.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.ChangeModeMenu.Name = "ChangeModeMenu";
            this.ChangeModeMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // ChangeVTOL_Mode
            // 
            this.ChangeVTOL_Mode.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.ChangeVTOL_Mode.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.ChangeVTOL_Mode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.multirotorToolStripMenuItem,
            this.fixedWingToolStripMenuItem});
            this.ChangeVTOL_Mode.Name = "ChangeVTOL_Mode";
            this.ChangeVTOL_Mode.Size = new System.Drawing.Size(129, 48);
            // 
            // multirotorToolStripMenuItem
            // 
            this.multirotorToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.multirotorToolStripMenuItem.Name = "multirotorToolStripMenuItem";
            this.multirotorToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            this.multirotorToolStripMenuItem.Text = L.GetResourceValue("COPTER");
            this.multirotorToolStripMenuItem.Click += new System.EventHandler(this.multirotorToolStripMenuItem_Click);
            // 
            // fixedWingToolStripMenuItem
            // 
            this.fixedWingToolStripMenuItem.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.fixedWingToolStripMenuItem.Name = "fixedWingToolStripMenuItem";
            this.fixedWingToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            this.fixedWingToolStripMenuItem.Text = L.GetResourceValue("AIRPLANE");
            this.fixedWingToolStripMenuItem.Click += new System.EventHandler(this.fixedWingToolStripMenuItem_Click);
            // 
            // DockTelemetry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.Controls.Add(this.TelemetryGrid);
            this.Controls.Add(this.ModeStatusGrid);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Right;
            this.DockText = L.GetResourceValue("Telemetry");
            this.Name = "DockTelemetry";
            this.SerializationKey = "DockTelemetry";
            this.Size = new System.Drawing.Size(306, 296);
            this.Tag = "Telemetry";
            this.Resize += new System.EventHandler(this.DockTelemetry_Resize);
            this.TelemetryGrid.ResumeLayout(false);
            this.darkContextMenu1.ResumeLayout(false);
            this.ModeStatusGrid.ResumeLayout(false);
            this.ModeStatusGrid.PerformLayout();
            this.ChangeVTOL_Mode.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        public System.Windows.Forms.TableLayoutPanel TelemetryGrid;
        private torsaFen.Forms.CustomControls.TelemetryModule TM1;
        private torsaFen.Forms.CustomControls.TelemetryModule TM8;
        private torsaFen.Forms.CustomControls.TelemetryModule TM7;
        private torsaFen.Forms.CustomControls.TelemetryModule TM6;
        private torsaFen.Forms.CustomControls.TelemetryModule TM5;
        private torsaFen.Forms.CustomControls.TelemetryModule TM4;
        private torsaFen.Forms.CustomControls.TelemetryModule TM3;
        private torsaFen.Forms.CustomControls.TelemetryModule TM2;
        private torsaFen.Forms.CustomControls.TelemetryModule TM9;
        private System.Windows.Forms.TableLayoutPanel ModeStatusGrid;
        public System.Windows.Forms.Label isArmed_Label;
        private System.Windows.Forms.Label ModeStatus2;
        private System.Windows.Forms.Label ModeStatus1;
        private DarkUI.Controls.DarkContextMenu ChangeModeMenu;
        private DarkUI.Controls.DarkContextMenu ChangeVTOL_Mode;
        private System.Windows.Forms.ToolStripMenuItem multirotorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fixedWingToolStripMenuItem;
        private DarkUI.Controls.DarkContextMenu darkContextMenu1;
        private System.Windows.Forms.ToolStripMenuItem changeColumnRowCountToolStripMenuItem;
    }
}
