// Stand-in for the dark-theme WinForms control and docking library: dark-coloured controls.
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Controls
{
    public class DarkButton : Button
    {
        public DarkButton()
        {
            FlatStyle = FlatStyle.Flat;
            UseVisualStyleBackColor = false;
            BackColor = Colors.LightBackground;
            ForeColor = Colors.LightText;
            FlatAppearance.BorderColor = Colors.LightBorder;
            FlatAppearance.MouseOverBackColor = Colors.LighterBackground;
            FlatAppearance.MouseDownBackColor = Colors.BlueSelection;
        }
    }

    public class DarkLabel : Label
    {
        public DarkLabel()
        {
            ForeColor = Colors.LightText;
        }
    }

    public class DarkContextMenu : ContextMenuStrip
    {
        public DarkContextMenu()
        {
            Renderer = new DarkToolStripRenderer();
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }
    }

    public class DarkToolStrip : ToolStrip
    {
        public DarkToolStrip()
        {
            Renderer = new DarkToolStripRenderer();
            BackColor = Colors.GreyBackground;
            ForeColor = Colors.LightText;
        }
    }

    // Professional renderer fed with the dark palette; arrows drawn in the text colour.
    public class DarkToolStripRenderer : ToolStripProfessionalRenderer
    {
        public DarkToolStripRenderer() : base(new DarkColorTable())
        {
            RoundedEdges = false;
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor = e.Item != null && !e.Item.Enabled ? Colors.DisabledText : Colors.LightText;
            base.OnRenderArrow(e);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!e.Item.Enabled)
                e.TextColor = Colors.DisabledText;
            base.OnRenderItemText(e);
        }
    }

    internal class DarkColorTable : ProfessionalColorTable
    {
        public override Color ToolStripDropDownBackground => Colors.GreyBackground;
        public override Color ToolStripGradientBegin => Colors.GreyBackground;
        public override Color ToolStripGradientMiddle => Colors.GreyBackground;
        public override Color ToolStripGradientEnd => Colors.GreyBackground;
        public override Color ToolStripBorder => Colors.GreyBackground;
        public override Color ImageMarginGradientBegin => Colors.GreyBackground;
        public override Color ImageMarginGradientMiddle => Colors.GreyBackground;
        public override Color ImageMarginGradientEnd => Colors.GreyBackground;
        public override Color MenuBorder => Colors.LightBorder;
        public override Color MenuItemBorder => Colors.BlueSelection;
        public override Color MenuItemSelected => Colors.BlueSelection;
        public override Color MenuItemSelectedGradientBegin => Colors.BlueSelection;
        public override Color MenuItemSelectedGradientEnd => Colors.BlueSelection;
        public override Color MenuItemPressedGradientBegin => Colors.LightBackground;
        public override Color MenuItemPressedGradientMiddle => Colors.LightBackground;
        public override Color MenuItemPressedGradientEnd => Colors.LightBackground;
        public override Color ButtonSelectedBorder => Colors.BlueSelection;
        public override Color ButtonSelectedHighlight => Colors.LighterBackground;
        public override Color ButtonSelectedGradientBegin => Colors.LighterBackground;
        public override Color ButtonSelectedGradientMiddle => Colors.LighterBackground;
        public override Color ButtonSelectedGradientEnd => Colors.LighterBackground;
        public override Color ButtonPressedGradientBegin => Colors.BlueSelection;
        public override Color ButtonPressedGradientMiddle => Colors.BlueSelection;
        public override Color ButtonPressedGradientEnd => Colors.BlueSelection;
        public override Color ButtonCheckedGradientBegin => Colors.LightBackground;
        public override Color ButtonCheckedGradientMiddle => Colors.LightBackground;
        public override Color ButtonCheckedGradientEnd => Colors.LightBackground;
        public override Color CheckBackground => Colors.LightBackground;
        public override Color CheckSelectedBackground => Colors.BlueSelection;
        public override Color SeparatorDark => Colors.LightBorder;
        public override Color SeparatorLight => Colors.GreyBackground;
    }
}
