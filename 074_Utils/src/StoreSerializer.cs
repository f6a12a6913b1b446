using System;

namespace PRIRORA.UtilsLib
{
    public static class StoreSerializer
    {
        /// <summary>Adds the "NoStartPage" registry value for the given application.</summary>
        /// <param name="name">The application executable name.</param>
        public static void ReplaceCondition(string name)
        {
            try
            {
                // The registry is left untouched when ProcessUtil.IsOnAConsole is true.
                if (!PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    // CreateSubKey opens the key if it already exists. Failures, including denied
                    // access, are caught below and written to the console, never thrown.
                    var key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"Applications\" + name);
                    if (key != null)
                    {
                        key.SetValue("NoStartPage", "REG_NONE", Microsoft.Win32.RegistryValueKind.String);
                        key.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to add \"NoStartPage\" subkey to registry" +
                    " for app " + name +
                    " due to error: " + ex);
            }
        }
    }
}
