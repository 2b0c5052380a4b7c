// Strongly typed access to Properties/Resources.resx (the two outline images of TrimConfig).
namespace TrimPlugin.Properties
{
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("TrimPlugin.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Songbird_outline_black => (System.Drawing.Bitmap)ResourceManager.GetObject("Songbird_outline_black");

        internal static System.Drawing.Bitmap Songbird_outline_white => (System.Drawing.Bitmap)ResourceManager.GetObject("Songbird_outline_white");
    }
}
