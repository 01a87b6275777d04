/*
 * Holds process-wide settable strings for hardware identifiers and an update server address,
 * shared through static members.
 */
namespace HelperClasses
{
    public static class Global
    {
        public static string Cpu { get; set; }
        public static string Bios { get; set; }
        public static string Board { get; set; }
        public static string Disk { get; set; }

        public static string UpdateServerUrl;
    }
}
