// Stand-in for the dark-theme WinForms control and docking library: dark-coloured controls.
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Config;

namespace DarkUI.Controls
{
    /// <summary>
    /// A stock WinForms Button set to FlatStyle.Flat and recoloured from the palette, whereas the
    /// library's DarkButton paints its own face, border and text.
    /// </summary>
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

        // The base paints face and border without text (see ControlText), then the text is drawn.
        private bool painting;
        /// <summary>
        /// While the base paints, Text reads as an empty string so the base draws no text. Any
        /// other code that reads Text during OnPaint also gets "", which never happens with a
        /// WinForms control.
        /// </summary>
        public override string Text { get => painting ? "" : base.Text; set => base.Text = value; }

        protected override void OnPaint(PaintEventArgs e)
        {
            painting = true;
            base.OnPaint(e);
            painting = false;
            ControlText.Draw(e.Graphics, this, TextAlign, UseMnemonic);
        }
    }

    public class DarkLabel : Label
    {
        public DarkLabel()
        {
            ForeColor = Colors.LightText;
        }

        private bool painting;
        public override string Text { get => painting ? "" : base.Text; set => base.Text = value; }

        protected override void OnPaint(PaintEventArgs e)
        {
            painting = true;
            base.OnPaint(e);
            painting = false;
            ControlText.Draw(e.Graphics, this, TextAlign, UseMnemonic);
        }
    }

    // Mono draws no line of a label's or button's text whose padded area is lower than the font's
    // line, so small padded buttons and 12 px labels showed blank: the text is drawn here unclipped.
    internal static class ControlText
    {
        /// <summary>
        /// The text is drawn with GDI+ Graphics.DrawString into the padded client area, while
        /// WinForms labels and buttons draw with TextRenderer by default. AutoEllipsis is never
        /// applied here, and disabled text is painted plainly in DisabledText.
        /// </summary>
        public static void Draw(Graphics g, Control c, ContentAlignment align, bool mnemonic)
        {
            int a = (int)align;
            var format = new StringFormat(StringFormatFlags.NoClip)
            {
                Alignment = (a & 0x111) != 0 ? StringAlignment.Near : (a & 0x222) != 0 ? StringAlignment.Center : StringAlignment.Far,
                LineAlignment = a < 0x10 ? StringAlignment.Near : a < 0x100 ? StringAlignment.Center : StringAlignment.Far,
                HotkeyPrefix = mnemonic ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.None
            };
            Rectangle r = c.ClientRectangle;
            r = new Rectangle(r.X + c.Padding.Left, r.Y + c.Padding.Top, r.Width - c.Padding.Horizontal, r.Height - c.Padding.Vertical);
            using (format)
            using (var brush = new SolidBrush(c.Enabled ? c.ForeColor : Colors.DisabledText))
                g.DrawString(c.Text, c.Font, brush, r, format);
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
