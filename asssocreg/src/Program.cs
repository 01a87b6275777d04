using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Setup;

namespace asssocreg {
    /// <summary>
    /// Program for setting up and handling shell associations for .psdb files.
    /// </summary>
    static class Program {
        [Flags]
        private enum HChangeNotifyEventID : int {
            /// <summary>
            /// Only SHCNE_ASSOCCHANGED is used in this file; the rest mirror the shell32 event
            /// values.
            /// </summary>
            SHCNE_ALLEVENTS = 0x7FFFFFFF,
            SHCNE_ASSOCCHANGED = 0x08000000,
            SHCNE_ATTRIBUTES = 0x00000800,
            SHCNE_CREATE = 0x00000002,
            SHCNE_DELETE = 0x00000004,
            SHCNE_DRIVEADD = 0x00000100,
            SHCNE_DRIVEADDGUI = 0x00010000,
            SHCNE_DRIVEREMOVED = 0x00000080,
            SHCNE_EXTENDED_EVENT = 0x04000000,
            SHCNE_FREESPACE = 0x00040000,
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
            SHCNE_MKDIR = 0x00000008,
            SHCNE_NETSHARE = 0x00000200,
            SHCNE_NETUNSHARE = 0x00000400,
            SHCNE_RENAMEFOLDER = 0x00020000,
            SHCNE_RENAMEITEM = 0x00000001,
            SHCNE_RMDIR = 0x00000010,
            SHCNE_SERVERDISCONNECT = 0x00004000,
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEIMAGE = 0x00008000,
            SHCNE_DISKEVENTS = 0x0002381F,
            SHCNE_GLOBALEVENTS = 0x0C0581E0,
            SHCNE_INTERRUPT = 0x08000000,
        }

        /// <summary>
        /// Flags for specifying what IDLists are being communicated to the SHChangeNotify and the GetChangeNotifyInfo.
        /// </summary>
        [Flags]
        public enum HChangeNotifyFlags : int {
            /// <summary>
            /// Both pidls specified in the SHChangeNotify function call are DWORD values cast as a void*.
            /// If this value is specified, the dwItem1 and dwItem2 parameters sent to SHChangeNotify,
            /// and retrieved from SHGetChangeNotifyInfo, contain DWORD values.
            /// </summary>
            SHCNF_DWORD = 0x0003,

            /// <summary>
            /// Both pidls certified in the SHChangeNotify are PIDLS.
            /// If this value is specified, the dwItem1 and dwItem2 parameters sent SHChangeNotify,
            /// and retrieved from SHGetChangeNotifyInfo, are ITEMIDLIST pointers.
            /// </summary>
            SHCNF_IDLIST = 0x0000,

            /// <summary>
            /// Both pidls certified in the SHChangeNotify are paths.
            /// If this value is specified, the dwItem1 and dwItem2 parameters sent SHChangeNotify,
            /// and retrieved from SHGetChangeNotifyInfo, are const char* (ANSI) strings.
            /// </summary>
            SHCNF_PATHA = 0x0001,

            /// <summary>
            /// Both pidls certified in the SHChangeNotify are printer friendly names.
            /// If this value is specified, the dwItem1 and dwItem2 parameters sent SHChangeNotify,
            /// and retrieved from SHGetChangeNotifyInfo, are printer friendly names.
            /// </summary>
            SHCNF_PRINTERA = 0x0002,

            /// <summary>
            /// Both pidls certified in the SHChangeNotify are unicode paths.
            /// If this value is specified, the dwItem1 and dwItem2 parameters sent SHChangeNotify,
            /// and retrieved from SHGetChangeNotifyInfo, are const wchar* (Unicode) strings.
            /// </summary>
            SHCNF_PATHW = 0x0005,

            /// <summary>
            /// Both pidls certified in the SHChangeNotify are unicode printer friendly names.
            /// If this value is specified, the dwItem1 and dwItem2 parameters sent SHChangeNotify,
            /// and retrieved from SHGetChangeNotifyInfo, are unicode printer friendly names.
            /// </summary>
            SHCNF_PRINTERW = 0x0006,

            /// <summary>
            /// Reserved.
            /// </summary>
            SHCNF_FLUSH = 0x1000,

            /// <summary>
            /// Used with SHCNF_FLUSH, the flush does not return until pending change notifications are delivered.
            /// </summary>
            SHCNF_FLUSHNOWAIT = 0x2000,

            /// <summary>
            /// Notify subfolders as well.
            /// </summary>
            SHCNF_NOTIFYRECURSIVE = 0x00010000
        }

        /// <summary>
        /// The signature has to match the native SHChangeNotify, which takes a LONG event ID, UINT
        /// flags and two pointer-sized items.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Program entry point.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            if(args.Length == 0) {
                // With no arguments the helper exits silently and touches nothing in the registry.
                return;
            }

            try {
                // The verb is matched case-insensitively, and any verb other than "create" or
                // "remove" falls through and does nothing.
                if (string.Equals(args[0], "create", StringComparison.CurrentCultureIgnoreCase)) {
                    // "create" needs the executable path as the second argument; without it
                    // args[1] throws IndexOutOfRangeException, which is shown and rethrown below.
                    CreateAssociation(args[1]);
                }

                if (string.Equals(args[0], "remove", StringComparison.CurrentCultureIgnoreCase)) {
                    RemoveAssociation();
                }
            } catch(Exception exception) {
                MessageBox.Show(exception.Message);
                // Rethrowing after the message box lets the process end with an unhandled
                // exception, so the installer sees a failure rather than a normal exit.
                throw;
            }
        }

        /// <summary>
        /// Create the .psdb shell association.
        /// </summary>
        public static void CreateAssociation(string executablePath) {
            // Both the program path and %1 are quoted so paths with spaces reach the program as
            // single arguments, e.g. "C:\Program Files\App\app.exe" "D:\My Docs\a.psdb".
            string command = string.Format("\"{0}\" \"%1\"", executablePath);

            RegistryKey key = Registry.ClassesRoot.CreateSubKey(".psdb");
            // The default value "PSDB" links the extension to the PSDB key whose open command is
            // written below; the two names must stay equal.
            Registry.SetValue(@"HKEY_CLASSES_ROOT\.psdb", "", "PSDB", RegistryValueKind.String);
            Registry.SetValue(@"HKEY_CLASSES_ROOT\.psdb", "ContentType", LabelSetup.LabelName, RegistryValueKind.String);
            Registry.SetValue(@"HKEY_CLASSES_ROOT\.psdb", "PerceivedType", "Document", RegistryValueKind.String);

            // CreateSubKey creates any missing parent keys, so PSDB, shell and open need not exist
            // beforehand.
            RegistryKey commandKey = Registry.ClassesRoot.CreateSubKey(@"PSDB\shell\open\command");
            commandKey.SetValue("", command, RegistryValueKind.String);
            commandKey.Close();
            key.Close();
            ChangeNotify();
        }

        /// <summary>
        /// Remove the .psdb shell association.
        /// </summary>
        public static void RemoveAssociation() {
            // DeleteSubKey throws if .psdb is missing, so removing twice fails here before PSDB is
            // touched.
            Registry.ClassesRoot.DeleteSubKey(".psdb");
            // DeleteSubKeyTree removes PSDB with all its subkeys, which DeleteSubKey would refuse
            // to do while shell\open\command remains.
            Registry.ClassesRoot.DeleteSubKeyTree("PSDB");
            // The shell caches associations, so without this notification Explorer would keep
            // showing the old icon and handler.
            ChangeNotify();
        }

        public static void ChangeNotify() {
            // SHCNE_ASSOCCHANGED takes no items, so both item pointers are zero.
            SHChangeNotify(HChangeNotifyEventID.SHCNE_ASSOCCHANGED, HChangeNotifyFlags.SHCNF_FLUSHNOWAIT | HChangeNotifyFlags.SHCNF_NOTIFYRECURSIVE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
