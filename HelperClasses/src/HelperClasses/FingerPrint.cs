using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace HelperClasses
{
    public static class FingerPrint
    {
        /// <summary>
        /// The MD5 of this machine's hardware strings as 32 hex digits. Each string that Global does
        /// not hold yet is read from Windows' hardware description in HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string MachineId
        {
            get
            {
                Global.Cpu = Global.Cpu ?? Read(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString");
                Global.Bios = Global.Bios ?? Read(@"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion");
                Global.Board = Global.Board ?? Read(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct");
                Global.Disk = Global.Disk ?? Read(@"SYSTEM\CurrentControlSet\Services\disk\Enum", "0");

                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Global.Cpu + Global.Bios + Global.Board + Global.Disk));
                    StringBuilder id = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        id.Append(b.ToString("x2"));
                    }
                    return id.ToString();
                }
            }
        }

        /// <summary>
        /// A missing key or value reads as "".
        /// </summary>
        private static string Read(string path, string name)
        {
            return Convert.ToString(Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\{0}", path), name, ""));
        }
    }
}
