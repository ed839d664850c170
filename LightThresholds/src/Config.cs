using System;
using System.Linq;
using System.Configuration;
using System.Reflection;

namespace LightThresholds
{
    /// <summary>
    ///     Stores all settings strings for the DA_LightingAppSettings
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// reload the app settings file
        /// </summary>
        internal static void Reload()
        {
            // Refreshes the process's cached appSettings section. The properties below reopen the
            // assembly's file on every read in any case.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        ///     The setting where we look up the version string
        /// </summary>
        internal static string ProductVersion
        {
            // Null when the key is missing.
            get { return getAppSettingValue("ProductVersion"); }
        }

        /// <summary>
        ///     The setting where we look up that debug logging is enabled
        /// </summary>
        internal static bool DebugLogging
        {   
            // Anything other than "0" counts as true, including a missing key (null), so this and
            // the other "== 0" flags default to on.
            get { return getAppSettingValue("DebugLogging") == "0" ? false : true; }
        }


        /// <summary>
        ///     The setting where we look up whether to apply a lighting scheme
        /// </summary>
        internal static bool Override3DViewLightingScheme
        {
            get { return getAppSettingValue("Override3DViewLightingScheme") == "0" ? false : true; }
        }


        /// <summary>
        ///     The setting where we look up whether to apply a background style (color vs gradient)
        /// </summary>
        internal static bool Override3DViewBackgroundStyle
        {
            get { return getAppSettingValue("Override3DViewBackgroundStyle") == "0" ? false : true; }
        }

        /// <summary>
        ///     The setting where we look up whether or not to override the section box.
        /// </summary>
        internal static bool Override3DViewSectionBox
        {
            get { return getAppSettingValue("Override3DViewSectionBox") == "0" ? false : true; }
        }


        /// <summary>
        ///     The setting where we look up whether or not to override the view visibility of non-permanent categories
        /// </summary>
        internal static bool OverrideVisibilityNonPermanentCategories
        {
            get { return getAppSettingValue("OverrideVisibilityNonPermanentCategories") == "0" ? false : true; }
        }


        /// <summary>
        ///     The setting where we look up whether or not to override the view visibility of phase filter
        /// </summary>
        internal static bool OverridePhaseFilter
        {
            get { return getAppSettingValue("OverridePhaseFilter") == "0" ? false : true; }
        }

    

        /// <summary>
        ///     The setting where we look up whether or not to override the view template on which render analysis is performed
        /// </summary>
        internal static bool OverrideViewTemplate
        {
            get { return getAppSettingValue("OverrideViewTemplate") == "0" ? false : true; }
        }

        /// <summary>
        ///     The setting where we look up whether or not to save and compare model events between results.
        /// </summary>
        internal static bool TrackModelChanges
        {
            get { return getAppSettingValue("TrackModelChanges") == "0" ? false : true; }
        }

        /// <summary>
        ///     The setting where we look up whether or not to bypass the climate data server and use a set of DNI, DHI and GHI values coded in
        ///     the config file
        /// </summary>
        internal static bool UseSpecifiedWeatherDataValues
        {
            // By contrast, only the exact value "1" turns this on: a missing key or any other text
            // reads as false.
            get { return getAppSettingValue("UseSpecifiedWeatherDataValues") == "1" ? true : false; }
        }

        /// <summary>
        ///     The setting where we look up the analysis time of the first set of DNI, DHI and GHI values coded in
        ///     the config file
        /// </summary>
        internal static string AnalysisTime1
        {
            get { return getAppSettingValue("AnalysisTime1"); }
        }

        /// <summary>
        /// The dniN, dhiN and ghiN values read 0 when the key is missing or its text does not parse
        /// as a number.
        /// </summary>
        internal static double dni1
        {
            get { return getAppSettingValueAsDouble("dni1"); }
        }
        internal static double dhi1
        {
            get { return getAppSettingValueAsDouble("dhi1"); }
        }
        internal static double ghi1
        {
            get { return getAppSettingValueAsDouble("ghi1"); }
        }

        internal static string AnalysisTime2
        {
            get { return getAppSettingValue("AnalysisTime2"); }
        }

        internal static double dni2
        {
            get { return getAppSettingValueAsDouble("dni2"); }
        }
        internal static double dhi2
        {
            get { return getAppSettingValueAsDouble("dhi2"); }
        }
        internal static double ghi2
        {
            get { return getAppSettingValueAsDouble("ghi2"); }
        }
        /// <summary>
        ///     The setting where we look up whether or not the application is enabled in workshared documents
        /// </summary>
        internal static bool EnableInWorksharedDoc
        {
            // Off unless the value is exactly "1", like UseSpecifiedWeatherDataValues.
            get { return getAppSettingValue("EnableInWorksharedDoc") == "1" ? true : false; }
        }


        /// <summary>
        ///     Helper property to look up the current assembly's configuration file.
        ///     Note: This should never be cached since the app settings are read-only here.
        /// </summary>
        private static System.Configuration.Configuration CurrentConfig
        {
            get
            {
                // The only way to change the current application settings (called "DA_LightingAppSettings")
                // is to modify the config file associated with the current assembly.  This is because the
                // application settings are associated with the assembly rather than the instance of
                // our application.
                String assemblyPath = Assembly.GetExecutingAssembly().Location;

                // Open the configuration file
                return ConfigurationManager.OpenExeConfiguration(assemblyPath);

                // See the this discussion for more info on application setting file locations:
                //      http://msdn.microsoft.com/en-CA/library/aa903305(v=vs.71).aspx
            }
        }

        /// <summary>
        ///     Helper code to find a setting from those stored in our current application settings
        /// </summary>
        /// <param name="key">The setting key for which we want the value</param>
        /// <returns>The value associated with <paramref name="key"/></returns>
        private static String getAppSettingValue(String key)
        {
            // The Settings indexer returns null for a missing key instead of throwing.
            KeyValueConfigurationElement element = CurrentConfig.AppSettings.Settings[key];
            if (element != null)
                return element.Value;

            return null;
        }

        private static double getAppSettingValueAsDouble(String key)
        {
            double value = 0;
            String str_value = getAppSettingValue(key);

            if (str_value != null)
                try
                {
                    // InvariantCulture makes "0.5" parse as one half under every regional setting.
                    // With the current culture, a locale using a decimal comma would read it
                    // differently.
                    value = Double.Parse(str_value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Text that does not parse falls back to 0, the same as a missing key.
                    value = 0;
                }
            return value;
        }
    }
}
