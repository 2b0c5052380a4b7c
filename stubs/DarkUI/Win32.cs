// Stand-in for the dark-theme WinForms control and docking library: Win32 message filters.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DarkUI.Win32
{
    // Sends mouse-wheel messages to the window under the cursor instead of the focused one.
    // Only on Windows; elsewhere the messages pass through unchanged.
    public class ControlScrollFilter : IMessageFilter
    {
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_MOUSEHWHEEL = 0x020E;

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_MOUSEWHEEL && m.Msg != WM_MOUSEHWHEEL)
                return false;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            IntPtr hWnd = WindowFromPoint(Cursor.Position);
            if (hWnd == IntPtr.Zero || hWnd == m.HWnd || Control.FromHandle(hWnd) == null)
                return false;

            SendMessage(hWnd, m.Msg, m.WParam, m.LParam);
            return true;
        }
    }
}
