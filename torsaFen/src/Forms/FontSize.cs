/*
 * Offers two buttons that call MainView.ChangeFontSizeForAll with -1 or +1, so each click shrinks
 * or grows the main window's fonts by one step; the window itself always uses the Night color
 * scheme.
 */
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;
using torsaFen.GDCommon;

namespace torsaFen.Forms
{
    /// <summary> Small window that makes the main window's fonts larger or smaller by one point. </summary>
    public class FontSize : Form
    {
        private readonly MainView _mainView;

        public FontSize(MainView mainView)
        {
            _mainView = mainView;
            var colors = ColorTheme.Colors[ColorTheme.ColorScheme.Night];
            Text = "Font size";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(180, 50);
            BackColor = colors.BackColor;
            ForeColor = colors.ForeColor;

            var smaller = new DarkButton { Text = "A-", Location = new Point(10, 10), Size = new Size(75, 28) };
            var larger = new DarkButton { Text = "A+", Location = new Point(95, 10), Size = new Size(75, 28) };
            // The window keeps no state of its own; each click is forwarded to the main view held
            // in _mainView.
            smaller.Click += (s, e) => _mainView.ChangeFontSizeForAll(-1);
            larger.Click += (s, e) => _mainView.ChangeFontSizeForAll(1);
            Controls.AddRange(new Control[] { smaller, larger });
        }
    }
}
