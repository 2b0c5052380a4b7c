/*
 * Gives small dialogs the same border, placement, size and night colours, and hands the colours
 * back so callers can paint their own text boxes to match.
 */
using System.Drawing;
using System.Windows.Forms;
using torsaFen.GDCommon;

namespace torsaFen.Forms.Dialogs
{
    /// <summary> The frame the program's small dialogs share: fixed size, no taskbar entry, night colours. </summary>
    internal static class FixedDialog
    {
        /// <summary>
        /// Always takes the Night scheme, sets the form's title, frame, size and colours in place,
        /// and returns those colours.
        /// </summary>
        public static ColorTheme.SchemeColors Setup(Form form, string title, Size clientSize, FormStartPosition position = FormStartPosition.CenterScreen)
        {
            var colors = ColorTheme.Colors[ColorTheme.ColorScheme.Night];
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = position;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.ClientSize = clientSize;
            form.BackColor = colors.BackColor;
            form.ForeColor = colors.ForeColor;
            return colors;
        }
    }
}
