using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	internal static class GlobalSettingsStore
	{
		private const String	AppName = "ProcessUtil";
		/// <summary>
		/// Computed once when the class is first used; later changes to the configuration directory
		/// are not seen.
		/// </summary>
		private static readonly String settingsFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, AppName + ".cfg");

		public static String FilePath => GlobalSettingsStore.settingsFilePath;

		/// <remarks>Returns null in case of error.</remarks>
		public static GlobalSettings Load()
		{
			try
			{
				// A missing file is not an error: it yields null with no console message, the same
				// result as a failed read.
				if (File.Exists(GlobalSettingsStore.settingsFilePath))
					return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(GlobalSettingsStore.settingsFilePath);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: failed reading " + AppName + " development settings from file:\n" + "{0}", ex);
			}
			return null;
		}

		public static Boolean Save(GlobalSettings settings)
		{
			return SaveToFile(settings, GlobalSettingsStore.settingsFilePath);
		}

		public static Boolean SaveBackup(GlobalSettings settings, String filePath)
		{
			// Both paths are made absolute before comparing, so a relative or differently written
			// path to the standard file is still refused. Letter case is ignored except on Unix, where
			// paths differing only in case name different files.
			if (string.Equals(Path.GetFullPath(filePath), Path.GetFullPath(GlobalSettingsStore.settingsFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");

			return SaveToFile(settings, filePath);
		}

		private static Boolean SaveToFile(GlobalSettings settings, String filePath)
		{
			try
			{
				FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer(settings, filePath);
				return true;
			}
			catch (Exception ex)
			{
				// Failures are only written to the console; callers learn of them through the
				// false return value.
				Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, ex);
			}
			return false;
		}
	}
}
