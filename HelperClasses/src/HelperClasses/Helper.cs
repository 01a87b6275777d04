using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace HelperClasses
{
    public static class Helper
    {
        /// <summary>
        /// The two-letter language of the current UI culture, or null when that culture is the
        /// invariant one.
        /// </summary>
        public static string MyCultureInfo()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            return culture.Equals(CultureInfo.InvariantCulture) ? null : culture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The running program's version, from the entry assembly; where a host loaded the program
        /// without one (a test runner), this library's.
        /// </summary>
        public static string VersionString
        {
            get
            {
                return (Assembly.GetEntryAssembly() ?? typeof(Helper).Assembly).GetName().Version.ToString();
            }
        }

        /// <summary>
        /// The arguments after the program's own path, each as "&amp;" + argument; null when there
        /// are none.
        /// </summary>
        public static string ReadCommandLineArguments()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2)
            {
                return null;
            }

            StringBuilder text = new StringBuilder();
            for (int i = 1; i < args.Length; i++)
            {
                text.Append("&").Append(args[i]);
            }
            return text.ToString();
        }
    }
}
