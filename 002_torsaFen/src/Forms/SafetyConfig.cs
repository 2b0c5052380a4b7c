using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;

namespace torsaFen.Forms
{
    /// <summary> Document page for the vehicle's emergency actions ("SafetyConfigUI"). </summary>
    public class SafetyConfig : DarkDocument
    {
        private DarkLabel LBL_Info;

        public SafetyConfig()
        {
            DockText = "Emergency actions";
            LBL_Info = new DarkLabel { Text = "Emergency actions of the vehicle", Dock = DockStyle.Top, Height = 24, Padding = new Padding(5) };
            Controls.Add(LBL_Info);
        }
    }
}
