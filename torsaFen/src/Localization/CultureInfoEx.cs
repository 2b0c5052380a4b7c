using System.Globalization;

namespace Localization
{
    public static class CultureInfoEx
    {
        /// <summary> The culture of a language setting such as "EN" or "Uk", or null for an unknown name. </summary>
        public static CultureInfo GetCultureInfo(string name)
        {
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
