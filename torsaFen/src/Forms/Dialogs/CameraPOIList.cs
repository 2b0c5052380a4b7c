/*
 * A dialog that lists the mission's camera points once, when it is built. It sends the selected
 * point to the map window's camera-pointing action when the button is clicked or a row is
 * double-clicked.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DarkUI.Controls;
using torsaFen.MissionStorage;
using Utilities;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Lists the in-flight camera points (CAMERAPOI items) of a mission. "Point camera" turns the
    /// vehicle's camera to the chosen point through the map window.
    /// </summary>
    public class CameraPOIList : Form
    {
        private readonly Mission mission;
        private ListView LV_Points;
        private DarkButton BTN_PointCamera;
        private DarkButton BTN_Close;

        public CameraPOIList(string title, Mission mission)
        {
            this.mission = mission;
            InitializeComponent(title);
            FillList();
        }

        private void InitializeComponent(string title)
        {
            var colors = FixedDialog.Setup(this, title, new Size(420, 260), FormStartPosition.CenterParent);

            LV_Points = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                Location = new Point(10, 10),
                Size = new Size(400, 200),
                BackColor = colors.BackColor,
                ForeColor = colors.ForeColor
            };
            LV_Points.Columns.Add("#", 40);
            LV_Points.Columns.Add("Name", 140);
            LV_Points.Columns.Add("Latitude", 105);
            LV_Points.Columns.Add("Longitude", 105);
            LV_Points.DoubleClick += BTN_PointCamera_Click;

            BTN_PointCamera = new DarkButton { Text = "Point camera", Location = new Point(230, 222), Size = new Size(95, 26) };
            BTN_Close = new DarkButton { Text = "Close", Location = new Point(335, 222), Size = new Size(75, 26) };
            BTN_PointCamera.Click += BTN_PointCamera_Click;
            BTN_Close.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { LV_Points, BTN_PointCamera, BTN_Close });
            CancelButton = BTN_Close;
        }

        private void FillList()
        {
            LV_Points.Items.Clear();
            // The # column shows the 1-based mission index, so numbers skip the other items. For
            // example, camera points at indexes 2 and 5 show as 3 and 6.
            for (int i = 0; i < mission.WaypointCount; i++)
            {
                Locationwp wp = mission.GetWaypoint(i).Waypoint;
                if (wp.wpType != WPType.CAMERAPOI)
                    continue;
                // Tag keeps the point as a PointLatLngAlt, which the click handler casts back.
                var item = new ListViewItem(new[]
                {
                    (i + 1).ToString(),
                    wp.name ?? "",
                    wp.lat.ToString("0.0000000", CultureInfo.InvariantCulture),
                    wp.lng.ToString("0.0000000", CultureInfo.InvariantCulture)
                }) { Tag = wp.toLatLonAlt() };
                LV_Points.Items.Add(item);
            }
        }

        private void BTN_PointCamera_Click(object sender, EventArgs e)
        {
            // Without a selection, the button and double-click do nothing.
            if (LV_Points.SelectedItems.Count == 0)
                return;
            MainView._dockMap.PointCameraAction((PointLatLngAlt)LV_Points.SelectedItems[0].Tag);
        }
    }
}
