using System;
using System.Reflection;
using Microsoft.Win32;
using Setup;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs asssocreg.exe's Main in this process, so that it and the checks share Mono's registry
    /// cache. xunit.runner.json turns shadow copying off, so that the stand-in libshell32.so lies
    /// beside the loaded asssocreg.exe.
    /// </summary>
    public class AssocregTests
    {
        public AssocregTests()
        {
            // With no display MessageBox.Show throws at once instead of waiting for a click.
            Environment.SetEnvironmentVariable("DISPLAY", null);
        }

        static void Run(params string[] args)
        {
            try
            {
                Assembly.Load("asssocreg").EntryPoint.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException exception)
            {
                throw exception.InnerException;
            }
        }

        static bool Registered()
        {
            using (RegistryKey extension = Registry.ClassesRoot.OpenSubKey(".psdb"))
            using (RegistryKey program = Registry.ClassesRoot.OpenSubKey("PSDB"))
            {
                return extension != null || program != null;
            }
        }

        [Fact]
        public void CreateWritesTheAssociationAndRemoveTakesItAway()
        {
            Run("create", "/opt/My Apps/psdb.exe");

            Assert.Equal("PSDB", Registry.GetValue(@"HKEY_CLASSES_ROOT\.psdb", "", null));
            Assert.Equal(LabelSetup.LabelName, Registry.GetValue(@"HKEY_CLASSES_ROOT\.psdb", "ContentType", null));
            Assert.Equal("Document", Registry.GetValue(@"HKEY_CLASSES_ROOT\.psdb", "PerceivedType", null));
            Assert.Equal("\"/opt/My Apps/psdb.exe\" \"%1\"", Registry.GetValue(@"HKEY_CLASSES_ROOT\PSDB\shell\open\command", "", null));

            Run("REMOVE");

            Assert.False(Registered());
        }

        [Fact]
        public void FailuresLeaveMainAndChangeNothing()
        {
            Assert.False(Registered());

            Assert.ThrowsAny<Exception>(() => Run("create"));
            Assert.False(Registered());
            Assert.ThrowsAny<Exception>(() => Run("remove"));

            Run();
            Run("list");
            Assert.False(Registered());
        }
    }
}
