/*
 * Writes a string value named NoStartPage under HKEY_CLASSES_ROOT\Applications\<name>, creating
 * the key if needed, but only when ProcessUtil.IsOnAConsole is false. Any exception is written to
 * the console rather than thrown.
 */
using System;
using Microsoft.Win32;

namespace PRIRORA.UtilsLib
{
   public static class EditRegistry
   {
      public static void DisableTaskbarContextOptionsExceptClose(string appProcessName)
      {
         try
         {
            if (!ProcessUtil.IsOnAConsole)
            {
               var appKey = Registry.ClassesRoot.CreateSubKey($@"Applications\{appProcessName}");
               // CreateSubKey may return null when it fails, hence the null-conditional calls.
               appKey?.SetValue("NoStartPage", "REG_NONE", RegistryValueKind.String);
               appKey?.Close();
            }
         }
         catch (Exception ex)
         {
            Console.WriteLine($"Failed to add \"NoStartPage\" subkey to registry for app {appProcessName} due to error: {ex}");
         }
      }
   }
}
