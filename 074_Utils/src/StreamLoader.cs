using Microsoft.Win32;
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class StreamLoader
    {
        /// <summary>
        /// Adds a registry key for the given application with NoStartPage set.
        /// When IE10 is installed, this causes the web page to open in a tab with all the IE chrome, except the
        /// "open in desktop" button, missing.
        /// </summary>
        /// <param name="appName">The basename of the application.</param>
        public static void UnregisterMemory(string appName)
        {
            try
            {
                // The key is only written when this flag is false.
                if (!ProcessUtil.IsOnAConsole)
                {
                    // CreateSubKey opens the key if it exists; writing under ClassesRoot may need
                    // rights the process lacks, and any failure is only written to the console.
                    var key = Registry.ClassesRoot.CreateSubKey(@"Applications\" + appName);

                    key?.SetValue("NoStartPage", "REG_NONE", RegistryValueKind.String);

                    key?.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to add \"NoStartPage\" subkey to registry for app {appName} due to error: {e}");
            }
        }
    }
}
