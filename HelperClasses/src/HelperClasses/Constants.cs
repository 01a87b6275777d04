/*
 * Builds the installers folder path by appending a fixed subfolder name to the machine-wide
 * application data directory.
 */
using System;

namespace HelperClasses
{
    public static class Constants
    {
        public static string PathWithInstallers
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroNix");
            }
        }
    }
}
