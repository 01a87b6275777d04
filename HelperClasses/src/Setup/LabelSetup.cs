using System;
using System.Configuration;
using Microsoft.Win32;

namespace Setup
{
    /// <summary>
    /// This label's fixed name and the settings that its installer leaves behind.
    /// </summary>
    public static class LabelSetup
    {
        /// <summary>
        /// Written as the .psdb ContentType and used as the name of the label's registry key.
        /// </summary>
        public const string LabelName = "BriroNix";

        /// <summary>
        /// The back-office address, read from the running program's config file (appSettings key
        /// "BackofficeLink").
        /// </summary>
        public static string BackofficeLink
        {
            get
            {
                return ConfigurationManager.AppSettings["BackofficeLink"];
            }
        }

        /// <summary>
        /// The installer's tracking mark, value "Custom1" under HKEY_CURRENT_USER\Software\LabelName;
        /// null when it is missing.
        /// </summary>
        public static int? GetCustom1Key()
        {
            object value = Registry.GetValue(string.Format(@"HKEY_CURRENT_USER\Software\{0}", LabelName), "Custom1", null);
            return value == null ? (int?)null : Convert.ToInt32(value);
        }
    }
}
