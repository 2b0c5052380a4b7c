using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;

namespace torsaFen.Forms
{
    /// <summary> Document page for downloading the vehicle's log files ("LogDownloadTool"). </summary>
    public class LogDownload : DarkDocument
    {
        private DarkLabel LBL_Info;

        public LogDownload()
        {
            DockText = "Log download";
            LBL_Info = new DarkLabel { Text = "Log files of the vehicle", Dock = DockStyle.Top, Height = 24, Padding = new Padding(5) };
            Controls.Add(LBL_Info);
        }
    }
}
