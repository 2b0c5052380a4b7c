// Stand-in for the dark-theme WinForms control and docking library: colour palette.
using System.Drawing;

namespace DarkUI.Config
{
    /// <summary>
    /// Only part of DarkUI's palette; its Colors also has DarkBorder and more.
    /// </summary>
    public static class Colors
    {
        public static Color GreyBackground => Color.FromArgb(60, 63, 65);
        public static Color HeaderBackground => Color.FromArgb(50, 52, 54);
        public static Color DarkBackground => Color.FromArgb(43, 43, 43);
        public static Color LightBackground => Color.FromArgb(69, 73, 74);
        public static Color LighterBackground => Color.FromArgb(95, 101, 102);
        public static Color LightBorder => Color.FromArgb(81, 81, 81);
        public static Color BlueSelection => Color.FromArgb(72, 95, 154);
        public static Color LightText => Color.FromArgb(220, 220, 220);
        public static Color DisabledText => Color.FromArgb(153, 153, 153);
    }
}
