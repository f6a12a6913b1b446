/*
 * Reads and writes GlobalSettings as XML in a fixed "ProcessUtil.cfg" file under
 * SystemFilePaths.ConfigFileDir, through FileSerializableObject<GlobalSettings>. Reading gives
 * null when the file is absent or cannot be read. Writes go through one shared helper that returns
 * false on any exception. Failures are reported only on the console and never thrown, except for
 * the backup write's path check.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
   internal static class ActivatorTokenConditionSet
   {
      private const string AppName = "ProcessUtil";                                                 // v0.0.4  appName
      private static readonly string _settingsFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, $"{AppName}.cfg");

      public static string SettingsFilePath => _settingsFilePath;

      // Attempt to read global settings from file
      public static GlobalSettings ReadGlobalSettings()
      {
         try
         {
            if (File.Exists(_settingsFilePath))
               return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(_settingsFilePath);
         }
         catch (Exception ex)
         {
            Console.WriteLine("Error: failed reading {0} development settings from file:\n{1}", AppName, ex);
         }

         // Null covers both a missing file and a failed read, so callers cannot tell these apart
         // and must handle null.
         return null;
      }


      // Write GlobalSettings to file
      public static bool WriteGlobalSettings(GlobalSettings settings)
      {
         return WriteSettingsToFile(settings, _settingsFilePath);
      }


      // Write GlobalSettings to backup file
      public static bool WriteGlobalSettingsBackup(GlobalSettings settings, string filePath)
      {
         // Both paths are made absolute first, so a relative path that resolves to the standard
         // file is also rejected. The comparison ignores case except on Unix, where file names are
         // case-sensitive.
         if (string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(_settingsFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Specified backup file path is equivalent to the standard file path", nameof(filePath));

         return WriteSettingsToFile(settings, filePath);
      }


      /// <summary>
      /// Returns true only when serialisation completed without throwing; any exception is logged
      /// with the target path and turned into false.
      /// </summary>
      private static bool WriteSettingsToFile(GlobalSettings settings, string filePath)
      {
         try
         {
            // v1.0.1  Refactored to use standard (de)serialization methods in FileSerializableObject<>
            FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer(settings, filePath);
            return true;
         }
         catch (Exception ex)
         {
            Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, ex);
         }

         return false;
      }
   }
}
