// Strongly typed access to Properties/Resources.resx (blank placeholder images).
namespace torsaFen.Properties
{
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("torsaFen.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture { get; set; }

        private static System.Drawing.Bitmap Get(string name) => (System.Drawing.Bitmap)ResourceManager.GetObject(name, Culture);

        internal static System.Drawing.Bitmap broken_clouds => Get("broken_clouds");
        internal static System.Drawing.Bitmap clear_sky => Get("clear_sky");
        internal static System.Drawing.Bitmap corridor => Get("corridor");
        internal static System.Drawing.Bitmap droneSize => Get("droneSize");
        internal static System.Drawing.Bitmap droneSize_b => Get("droneSize_b");
        internal static System.Drawing.Bitmap fan_black_23 => Get("fan_black_23");
        internal static System.Drawing.Bitmap few_clouds => Get("few_clouds");
        internal static System.Drawing.Bitmap folowDisabled => Get("folowDisabled");
        internal static System.Drawing.Bitmap folowDisabled_b => Get("folowDisabled_b");
        internal static System.Drawing.Bitmap folowEnabled => Get("folowEnabled");
        internal static System.Drawing.Bitmap folowEnabled_b => Get("folowEnabled_b");
        internal static System.Drawing.Bitmap geoCircle => Get("geoCircle");
        internal static System.Drawing.Bitmap geoPoly => Get("geoPoly");
        internal static System.Drawing.Bitmap gps_off => Get("gps_off");
        internal static System.Drawing.Bitmap gps_on => Get("gps_on");
        internal static System.Drawing.Bitmap infinity_black_23 => Get("infinity_black_23");
        internal static System.Drawing.Bitmap infinity_white_23 => Get("infinity_white_23");
        internal static System.Drawing.Bitmap land => Get("land");
        internal static System.Drawing.Bitmap loiter => Get("loiter");
        internal static System.Drawing.Bitmap loiter_23 => Get("loiter_23");
        internal static System.Drawing.Bitmap loiter_b_23 => Get("loiter_b_23");
        internal static System.Drawing.Bitmap lte_telemetry => Get("lte_telemetry");
        internal static System.Drawing.Bitmap minus => Get("minus");
        internal static System.Drawing.Bitmap mist => Get("mist");
        internal static System.Drawing.Bitmap no_stopping => Get("no_stopping");
        internal static System.Drawing.Bitmap offline => Get("offline");
        internal static System.Drawing.Bitmap online => Get("online");
        internal static System.Drawing.Bitmap plus => Get("plus");
        internal static System.Drawing.Bitmap plus_b => Get("plus_b");
        internal static System.Drawing.Bitmap poi => Get("poi");
        internal static System.Drawing.Bitmap radioTelemetry => Get("radioTelemetry");
        internal static System.Drawing.Bitmap rain => Get("rain");
        internal static System.Drawing.Bitmap rally => Get("rally");
        internal static System.Drawing.Bitmap ruler => Get("ruler");
        internal static System.Drawing.Bitmap ruler_b => Get("ruler_b");
        internal static System.Drawing.Bitmap scattered_clouds => Get("scattered_clouds");
        internal static System.Drawing.Bitmap shower_rain => Get("shower_rain");
        internal static System.Drawing.Bitmap snow => Get("snow");
        internal static System.Drawing.Bitmap survey => Get("survey");
        internal static System.Drawing.Bitmap sync => Get("sync");
        internal static System.Drawing.Bitmap sync_b => Get("sync_b");
        internal static System.Drawing.Bitmap takeoff => Get("takeoff");
        internal static System.Drawing.Bitmap thunderstorm => Get("thunderstorm");
        internal static System.Drawing.Bitmap waypoint => Get("waypoint");
    }
}
