/*
 * Tests FingerPrint.MachineId by writing hardware strings into HKEY_LOCAL_MACHINE, clearing Global
 * and comparing the result with an independent MD5 of the expected concatenation. SetValue is
 * shared with BackofficeTests for the Custom1 value. Registry values and Global are restored in
 * finally so that other tests start from empty state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using HelperClasses;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class HelperClassesTests
    {
        /// <summary>
        /// Sets a registry value, or deletes it when the value is null.
        /// </summary>
        internal static void SetValue(RegistryKey root, string path, string name, object value)
        {
            // CreateSubKey opens or creates the key, so a delete on a key that was never written
            // still succeeds, and DeleteValue with false ignores a missing value.
            using (RegistryKey key = root.CreateSubKey(path))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter gives dashed upper-case pairs such as "0F-A1". Removing the dashes
                // and lowering them gives "0fa1", the same form as MachineId's "x2" formatting.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        [Fact]
        public void MachineIdHashesTheHardwareStringsInTheRegistry()
        {
            SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", "Test CPU 3.2GHz");
            SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion", "BIOS 1.07");
            SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", "Board X570");
            // With the disk value deleted, Read returns "", which adds nothing to the hashed text.
            SetValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\disk\Enum", "0", null);
            // Clearing Global makes MachineId read the registry instead of values cached by
            // earlier tests.
            Global.Cpu = Global.Bios = Global.Board = Global.Disk = null;
            try
            {
                string id = FingerPrint.MachineId;

                Assert.Equal(Md5("Test CPU 3.2GHzBIOS 1.07Board X570"), id);
                Assert.Equal("Test CPU 3.2GHz", Global.Cpu);
                Assert.Equal("", Global.Disk);
                // The second call hashes the cached Global strings and returns the same id.
                Assert.Equal(id, FingerPrint.MachineId);

                // A value already in Global wins over the registry, because ?? only reads when the
                // field is null.
                Global.Board = "Board B450";
                Assert.Equal(Md5("Test CPU 3.2GHzBIOS 1.07Board B450"), FingerPrint.MachineId);
            }
            finally
            {
                SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", null);
                SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion", null);
                SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", null);
                Global.Cpu = Global.Bios = Global.Board = Global.Disk = null;
            }
        }

        [Fact]
        public void InstallersLieInTheSharedFolder()
        {
            // "BriroNix" is the value of LabelSetup.LabelName, written out literally.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroNix"), Constants.PathWithInstallers);
        }
    }
}
