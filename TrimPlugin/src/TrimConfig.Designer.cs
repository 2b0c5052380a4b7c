#pragma warning disable CA1416

#region Using Directives

using DarkUI.Controls;
using Localization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TrimPlugin.Properties;

#endregion

namespace TrimPlugin
{
    partial class TrimConfig : DarkUI.Docking.DarkDocument
    {
        #region Fields
        
        private Panel BottomControls;
        private DarkButton BTN_Reboot;
        private DarkButton BTN_Close;
        private Panel PanelContainer;
        private Panel ImageContainer;
        private PictureBox SB_Image;
        private Panel MainPanel;
        private Panel ContentPanel;
        private Panel InfoPanel;
        private TableLayoutPanel tableLayoutPanel1;
        private DarkLabel LBL_PitchValue;
        private DarkLabel LBL_PitchTitle;
        private DarkLabel LBL_RollValue;
        private DarkLabel LBL_RollTitle;
        private Timer TelemetryUpdateTimer;
        private IContainer components;
        DarkLabel LB_AileronRightValue;
        DarkLabel LB_VtailLeftValue;
        DarkLabel LB_VtailRightValue;
        DarkLabel LB_AileronLeftValue;
        DarkButton BTN_AileronLeftUp;
        DarkButton BTN_AileronLeftDown;
        DarkButton BTN_AileronRightDown;
        DarkButton BTN_AileronRightUp;
        DarkButton BTN_VtailLeftDown;
        DarkButton BTN_VtailLeftUp;
        DarkButton BTN_VtailRightDown;
        DarkButton BTN_VtailRightUp;
        #endregion

        #region Methods

        #region Private Methods

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.PanelContainer = new System.Windows.Forms.Panel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.ContentPanel = new System.Windows.Forms.Panel();
            this.ImageContainer = new System.Windows.Forms.Panel();
            this.BTN_VtailLeftDown = new DarkUI.Controls.DarkButton();
            this.BTN_VtailLeftUp = new DarkUI.Controls.DarkButton();
            this.BTN_VtailRightDown = new DarkUI.Controls.DarkButton();
            this.BTN_VtailRightUp = new DarkUI.Controls.DarkButton();
            this.BTN_AileronRightDown = new DarkUI.Controls.DarkButton();
            this.BTN_AileronRightUp= new DarkUI.Controls.DarkButton();
            this.BTN_AileronLeftDown = new DarkUI.Controls.DarkButton();
            this.BTN_AileronLeftUp = new DarkUI.Controls.DarkButton();
            this.LB_VtailLeftValue = new DarkUI.Controls.DarkLabel();
            this.LB_VtailRightValue = new DarkUI.Controls.DarkLabel();
            this.LB_AileronLeftValue = new DarkUI.Controls.DarkLabel();
            this.LB_AileronRightValue = new DarkUI.Controls.DarkLabel();
            this.SB_Image = new System.Windows.Forms.PictureBox();
            this.InfoPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.LBL_PitchValue = new DarkUI.Controls.DarkLabel();
            this.LBL_PitchTitle = new DarkUI.Controls.DarkLabel();
            this.LBL_RollValue = new DarkUI.Controls.DarkLabel();
            this.LBL_RollTitle = new DarkUI.Controls.DarkLabel();
            this.BottomControls = new System.Windows.Forms.Panel();
            this.BTN_Reboot = new DarkUI.Controls.DarkButton();
            this.BTN_Close = new DarkUI.Controls.DarkButton();
            this.TelemetryUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.PanelContainer.SuspendLayout();
            this.MainPanel.SuspendLayout();
            this.ContentPanel.SuspendLayout();
            this.ImageContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SB_Image)).BeginInit();
            this.InfoPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.BottomControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelContainer
            // 
            this.PanelContainer.Controls.Add(this.MainPanel);
            this.PanelContainer.Controls.Add(this.BottomControls);
            this.PanelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelContainer.Location = new System.Drawing.Point(5, 5);
            this.PanelContainer.Name = "PanelContainer";
            this.PanelContainer.Padding = new System.Windows.Forms.Padding(10);
            this.PanelContainer.Size = new System.Drawing.Size(803, 437);
            this.PanelContainer.TabIndex = 0;
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.ContentPanel);
            this.MainPanel.Controls.Add(this.InfoPanel);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(10, 10);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(783, 385);
            this.MainPanel.TabIndex = 2;
            // 
            // ContentPanel
            // 
            this.ContentPanel.Controls.Add(this.ImageContainer);
            this.ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContentPanel.Location = new System.Drawing.Point(0, 45);
            this.ContentPanel.Name = "ContentPanel";
            this.ContentPanel.Size = new System.Drawing.Size(783, 340);
            this.ContentPanel.TabIndex = 1;
            // 
            // ImageContainer
            // 
            this.ImageContainer.Controls.Add(this.BTN_VtailLeftDown);
            this.ImageContainer.Controls.Add(this.BTN_VtailLeftUp);
            this.ImageContainer.Controls.Add(this.BTN_VtailRightDown);
            this.ImageContainer.Controls.Add(this.BTN_VtailRightUp);
            this.ImageContainer.Controls.Add(this.BTN_AileronRightDown);
            this.ImageContainer.Controls.Add(this.BTN_AileronRightUp);
            this.ImageContainer.Controls.Add(this.BTN_AileronLeftDown);
            this.ImageContainer.Controls.Add(this.BTN_AileronLeftUp);
            this.ImageContainer.Controls.Add(this.LB_VtailLeftValue);
            this.ImageContainer.Controls.Add(this.LB_VtailRightValue);
            this.ImageContainer.Controls.Add(this.LB_AileronLeftValue);
            this.ImageContainer.Controls.Add(this.LB_AileronRightValue);
            this.ImageContainer.Controls.Add(this.SB_Image);
            this.ImageContainer.Location = new System.Drawing.Point(141, 38);
            this.ImageContainer.Name = "ImageContainer";
            this.ImageContainer.Padding = new System.Windows.Forms.Padding(10);
            this.ImageContainer.Size = new System.Drawing.Size(500, 250);
            this.ImageContainer.TabIndex = 2;
            // 
            // BTN_VtailLeftDown
            // 
            this.BTN_VtailLeftDown.Location = new System.Drawing.Point(143, 213);
            this.BTN_VtailLeftDown.Name = "BTN_VtailLeftDown";
            this.BTN_VtailLeftDown.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_VtailLeftDown.Size = new System.Drawing.Size(53, 21);
            this.BTN_VtailLeftDown.TabIndex = 13;
            this.BTN_VtailLeftDown.Text = L.GetResourceValue("DOWN");
            // 
            // BTN_VtailLeftUp
            // 
            this.BTN_VtailLeftUp.Location = new System.Drawing.Point(143, 188);
            this.BTN_VtailLeftUp.Name = "BTN_VtailLeftUp";
            this.BTN_VtailLeftUp.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_VtailLeftUp.Size = new System.Drawing.Size(53, 21);
            this.BTN_VtailLeftUp.TabIndex = 12;
            this.BTN_VtailLeftUp.Text = L.GetResourceValue("UP");
            // 
            // BTN_VtailRightDown
            // 
            this.BTN_VtailRightDown.Location = new System.Drawing.Point(303, 213);
            this.BTN_VtailRightDown.Name = "BTN_VtailRightDown";
            this.BTN_VtailRightDown.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_VtailRightDown.Size = new System.Drawing.Size(53, 21);
            this.BTN_VtailRightDown.TabIndex = 11;
            this.BTN_VtailRightDown.Text = L.GetResourceValue("DOWN");
            // 
            // BTN_VtailRightUp
            // 
            this.BTN_VtailRightUp.Location = new System.Drawing.Point(303, 188);
            this.BTN_VtailRightUp.Name = "BTN_VtailRightUp";
            this.BTN_VtailRightUp.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_VtailRightUp.Size = new System.Drawing.Size(53, 21);
            this.BTN_VtailRightUp.TabIndex = 10;
            this.BTN_VtailRightUp.Text = L.GetResourceValue("UP");
            // 
            // BTN_AileronRightDown
            // 
            this.BTN_AileronRightDown.Location = new System.Drawing.Point(382, 132);
            this.BTN_AileronRightDown.Name = "BTN_AileronRightDown";
            this.BTN_AileronRightDown.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_AileronRightDown.Size = new System.Drawing.Size(53, 21);
            this.BTN_AileronRightDown.TabIndex = 9;
            this.BTN_AileronRightDown.Text = L.GetResourceValue("DOWN");
            // 
            // BTN_AileronRightUp
            // 
            this.BTN_AileronRightUp.Location = new System.Drawing.Point(382, 58);
            this.BTN_AileronRightUp.Name = "BTN_AileronRightUp";
            this.BTN_AileronRightUp.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_AileronRightUp.Size = new System.Drawing.Size(53, 21);
            this.BTN_AileronRightUp.TabIndex = 8;
            this.BTN_AileronRightUp.Text = L.GetResourceValue("UP");
            // 
            // BTN_AileronLeftDown
            // 
            this.BTN_AileronLeftDown.Location = new System.Drawing.Point(61, 132);
            this.BTN_AileronLeftDown.Name = "BTN_AileronLeftDown";
            this.BTN_AileronLeftDown.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_AileronLeftDown.Size = new System.Drawing.Size(53, 21);
            this.BTN_AileronLeftDown.TabIndex = 7;
            this.BTN_AileronLeftDown.Text = L.GetResourceValue("DOWN");
            // 
            // BTN_AileronLeftUp
            // 
            this.BTN_AileronLeftUp.Location = new System.Drawing.Point(61, 58);
            this.BTN_AileronLeftUp.Name = "BTN_AileronLeftUp";
            this.BTN_AileronLeftUp.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_AileronLeftUp.Size = new System.Drawing.Size(53, 21);
            this.BTN_AileronLeftUp.TabIndex = 6;
            this.BTN_AileronLeftUp.Text = L.GetResourceValue("UP");
            // 
            // LB_VtailLeftValue
            // 
            this.LB_VtailLeftValue.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LB_VtailLeftValue.AutoSize = true;
            this.LB_VtailLeftValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LB_VtailLeftValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LB_VtailLeftValue.Location = new System.Drawing.Point(213, 220);
            this.LB_VtailLeftValue.Name = "LB_VtailLeftValue";
            this.LB_VtailLeftValue.Size = new System.Drawing.Size(32, 13);
            this.LB_VtailLeftValue.TabIndex = 5;
            this.LB_VtailLeftValue.Text = "0.00";
            // 
            // LB_VtailRightValue
            // 
            this.LB_VtailRightValue.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LB_VtailRightValue.AutoSize = true;
            this.LB_VtailRightValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LB_VtailRightValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LB_VtailRightValue.Location = new System.Drawing.Point(255, 220);
            this.LB_VtailRightValue.Name = "LB_VtailRightValue";
            this.LB_VtailRightValue.Size = new System.Drawing.Size(32, 13);
            this.LB_VtailRightValue.TabIndex = 4;
            this.LB_VtailRightValue.Text = "0.00";
            // 
            // LB_AileronLeftValue
            // 
            this.LB_AileronLeftValue.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LB_AileronLeftValue.AutoSize = true;
            this.LB_AileronLeftValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LB_AileronLeftValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LB_AileronLeftValue.Location = new System.Drawing.Point(82, 99);
            this.LB_AileronLeftValue.Name = "LB_AileronLeftValue";
            this.LB_AileronLeftValue.Size = new System.Drawing.Size(32, 13);
            this.LB_AileronLeftValue.TabIndex = 3;
            this.LB_AileronLeftValue.Text = "0.00";
            // 
            // LB_AileronRightValue
            // 
            this.LB_AileronRightValue.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.LB_AileronRightValue.AutoSize = true;
            this.LB_AileronRightValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LB_AileronRightValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LB_AileronRightValue.Location = new System.Drawing.Point(379, 99);
            this.LB_AileronRightValue.Name = "LB_AileronRightValue";
            this.LB_AileronRightValue.Size = new System.Drawing.Size(32, 13);
            this.LB_AileronRightValue.TabIndex = 2;
            this.LB_AileronRightValue.Text = "0.00";
            // 
            // SB_Image
            // 
            this.SB_Image.BackgroundImage = global::TrimPlugin.Properties.Resources.Songbird_outline_white;
            this.SB_Image.BackgroundImageLayout = ImageLayout.Stretch; 
            this.SB_Image.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SB_Image.Location = new System.Drawing.Point(10, 10);
            this.SB_Image.Name = "SB_Image";
            this.SB_Image.Size = new System.Drawing.Size(480, 230);
            this.SB_Image.TabIndex = 0;
            this.SB_Image.TabStop = false;
            // 
            // InfoPanel
            // 
            this.InfoPanel.Controls.Add(this.tableLayoutPanel1);
            this.InfoPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.InfoPanel.Location = new System.Drawing.Point(0, 0);
            this.InfoPanel.Name = "InfoPanel";
            this.InfoPanel.Size = new System.Drawing.Size(783, 45);
            this.InfoPanel.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.LBL_PitchValue, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.LBL_PitchTitle, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.LBL_RollValue, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.LBL_RollTitle, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(177, 45);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // LBL_PitchValue
            // 
            this.LBL_PitchValue.AutoSize = true;
            this.LBL_PitchValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_PitchValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LBL_PitchValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_PitchValue.Location = new System.Drawing.Point(93, 27);
            this.LBL_PitchValue.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_PitchValue.Name = "LBL_PitchValue";
            this.LBL_PitchValue.Size = new System.Drawing.Size(79, 13);
            this.LBL_PitchValue.TabIndex = 3;
            this.LBL_PitchValue.Text = "0.00";
            this.LBL_PitchValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_PitchTitle
            // 
            this.LBL_PitchTitle.AutoSize = true;
            this.LBL_PitchTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_PitchTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_PitchTitle.Location = new System.Drawing.Point(5, 27);
            this.LBL_PitchTitle.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_PitchTitle.Name = "LBL_PitchTitle";
            this.LBL_PitchTitle.Size = new System.Drawing.Size(78, 13);
            this.LBL_PitchTitle.TabIndex = 2;
            this.LBL_PitchTitle.Text = L.GetResourceValue("Pitch:");
            this.LBL_PitchTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_RollValue
            // 
            this.LBL_RollValue.AutoSize = true;
            this.LBL_RollValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_RollValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LBL_RollValue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_RollValue.Location = new System.Drawing.Point(93, 5);
            this.LBL_RollValue.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_RollValue.Name = "LBL_RollValue";
            this.LBL_RollValue.Size = new System.Drawing.Size(79, 12);
            this.LBL_RollValue.TabIndex = 1;
            this.LBL_RollValue.Text = "0.00";
            this.LBL_RollValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_RollTitle
            // 
            this.LBL_RollTitle.AutoSize = true;
            this.LBL_RollTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_RollTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_RollTitle.Location = new System.Drawing.Point(5, 5);
            this.LBL_RollTitle.Margin = new System.Windows.Forms.Padding(5);
            this.LBL_RollTitle.Name = "LBL_RollTitle";
            this.LBL_RollTitle.Size = new System.Drawing.Size(78, 12);
            this.LBL_RollTitle.TabIndex = 0;
            this.LBL_RollTitle.Text = L.GetResourceValue("Roll:");
            this.LBL_RollTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BottomControls
            // 
            this.BottomControls.Controls.Add(this.BTN_Reboot);
            this.BottomControls.Controls.Add(this.BTN_Close);
            this.BottomControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomControls.Location = new System.Drawing.Point(10, 395);
            this.BottomControls.Name = "BottomControls";
            this.BottomControls.Size = new System.Drawing.Size(783, 32);
            this.BottomControls.TabIndex = 1;
            // 
            // BTN_Reboot
            // 
            this.BTN_Reboot.Location = new System.Drawing.Point(89, 4);
            this.BTN_Reboot.Name = "BTN_Reboot";
            this.BTN_Reboot.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Reboot.Size = new System.Drawing.Size(83, 23);
            this.BTN_Reboot.TabIndex = 1;
            this.BTN_Reboot.Text = L.GetResourceValue("Reboot");
            // 
            // BTN_Close
            // 
            this.BTN_Close.Location = new System.Drawing.Point(5, 4);
            this.BTN_Close.Name = "BTN_Close";
            this.BTN_Close.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_Close.Size = new System.Drawing.Size(78, 23);
            this.BTN_Close.TabIndex = 0;
            this.BTN_Close.Text = L.GetResourceValue("Close");
            // 
            // TelemetryUpdateTimer
            // 
            this.TelemetryUpdateTimer.Interval = 1000;
            // 
            // TrimConfig
            // 
            this.Controls.Add(this.PanelContainer);
            this.Name = "TrimConfig";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(813, 447);
            this.PanelContainer.ResumeLayout(false);
            this.MainPanel.ResumeLayout(false);
            this.ContentPanel.ResumeLayout(false);
            this.ImageContainer.ResumeLayout(false);
            this.ImageContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SB_Image)).EndInit();
            this.InfoPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.BottomControls.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
