using System;
using System.Reflection;
using Setup;

namespace RemoteConfig
{
    /// <summary>
    /// Fetches the label's settings from the back-office and prints them. The licence key is read
    /// from standard input (an empty line for a trial); the program's own arguments are appended
    /// to the links.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Console.Write("Licence key (empty for a trial): ");
            string key = Console.ReadLine() ?? "";
            LabelConfig config = new Backoffice(key).RemoteConfig();
            Console.WriteLine();
            foreach (PropertyInfo property in typeof(LabelConfig).GetProperties())
            {
                Console.WriteLine(string.Format("{0}: {1}", property.Name, property.GetValue(config)));
            }
        }
    }
}
