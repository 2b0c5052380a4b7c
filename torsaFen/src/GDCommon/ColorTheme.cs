using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torsaFen.Forms.CustomControls;

namespace torsaFen.GDCommon
{
    /// <summary>
    /// Day (light) and Night (dark) colours of the program, applied to a whole control tree.
    /// </summary>
    public class ColorTheme
    {
        public enum ColorScheme { Day, Night }

        public class SchemeColors
        {
            public Color BackColor { get; set; }
            public Color ForeColor { get; set; }
        }

        public static readonly Dictionary<ColorScheme, SchemeColors> Colors = new Dictionary<ColorScheme, SchemeColors>
        {
            { ColorScheme.Day, new SchemeColors { BackColor = Color.FromArgb(240, 240, 240), ForeColor = Color.FromArgb(20, 20, 20) } },
            { ColorScheme.Night, new SchemeColors { BackColor = Color.FromArgb(60, 63, 65), ForeColor = Color.FromArgb(220, 220, 220) } },
        };

        public ColorScheme Theme { get; set; } = ColorScheme.Night;

        public Color BackColor { get { return Colors[Theme].BackColor; } }
        public Color ForeColor { get { return Colors[Theme].ForeColor; } }

        // Sets the theme's colours on every control of the collection and on their children.
        public void ApplyTheme(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                control.BackColor = BackColor;
                // A rich text box keeps the colours of its text runs (the coloured messages).
                if (!(control is RichTextBox))
                    control.ForeColor = ForeColor;
                ApplyTheme(control.Controls);
            }
        }

        // Switches the icons of the interactive text boxes in every open window. MainView swaps
        // its top-menu icons itself. Night goes with MainView.isDayMode, for which DockMap calls
        // SwitchIcons(false) on these boxes.
        public void SwitchIcons(ColorScheme scheme)
        {
            foreach (Form form in Application.OpenForms)
                SwitchIcons(form.Controls, scheme == ColorScheme.Day);
        }

        private static void SwitchIcons(Control.ControlCollection controls, bool useWhiteIcon)
        {
            foreach (Control control in controls)
            {
                if (control is InteractiveTextBox box)
                    box.SwitchIcons(useWhiteIcon);
                SwitchIcons(control.Controls, useWhiteIcon);
            }
        }
    }
}
