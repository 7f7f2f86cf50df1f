using System.Globalization;

namespace AgentCore.Languages
{
    public static class Language
    {
        /// <summary>
        /// Sets the culture and UI culture of the process; an unknown name throws CultureNotFoundException.
        /// </summary>
        public static void ChangeCulture(string name)
        {
#if NET
            var culture = CultureInfo.GetCultureInfo(name, predefinedOnly: true);
#else
            var culture = CultureInfo.GetCultureInfo(name);
#endif
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
