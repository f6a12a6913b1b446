using System;
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.TalbeVik;

namespace PRIRORA.TempestUtils
{
	/// <summary>
	/// These methods streamline management of the file containing global settings used to configure the global settings
	/// of various Tempest utilities programs.
	/// </summary>
	static class GlobalSettingsFile
	{
		/// <summary>
		/// File to which to configurable properties should be written by default.
		/// </summary>
		public static string DefaultFilePath => defaultFilePath;
		/// <summary>
		/// Used both as the file name stem and in error messages, so renaming it moves the settings
		/// file.
		/// </summary>
		const string settingsName = "ProcessUtil";
		static readonly string defaultFilePath =
			Path.Combine( SystemFilePaths.ConfigFileDir, $"{settingsName}.cfg" );

		/// <summary>
		/// Reads the process utilities' global settings file and returns its contents as a <see cref="GlobalSettings"/>
		/// object.  If the file cannot be read, this method returns <c>null</c>.
		/// </summary>
		public static GlobalSettings ReadGlobalSettings()
		{
			// Any exception from reading or deserializing is caught and reported on the console,
			// so callers only ever see null and never an exception.
			try
			{
				// A missing file is not an error: it yields null silently, the same result as a
				// failed read but without a message.
				if( File.Exists( defaultFilePath ) )
					return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer( defaultFilePath );
			}
			catch( Exception exc )
			{
				Console.WriteLine(
					"Error: failed reading {0} development settings from file:\n{1}", settingsName, exc
				);
			}
			// Null means either no file or an unreadable file; callers cannot tell which.
			return null;
		}

		/// <summary>
		/// Writes the specified global settings object, which presumably contains the global settings governing the
		/// process utilities.  This will write the user-specified development settings to their standard location in
		/// the Tempest configuration file directory.
		/// </summary>
		/// <param name="settings">The <see cref="GlobalSettings"/> object to write to the standard file.</param>
		public static bool WriteGlobalSettings( GlobalSettings settings )
		{
			return WriteSettingsToFile( settings, defaultFilePath );
		}

		/// <summary>
		/// Writes the specified global settings object, which presumably contains the global settings governing the
		/// process utilities, to the specified file.  This method throws an <see cref="ArgumentException"/> if the
		/// standard settings file is specified.
		/// </summary>
		/// <param name="settings">The <see cref="GlobalSettings"/> object to write to the specified file.</param>
		/// <param name="filePath">Path of the file to save the specified configurable properties to.</param>
		public static bool WriteGlobalSettingsBackup( GlobalSettings settings , string filePath )
		{
			// Both sides are normalized with Path.GetFullPath, so a relative path or one
			// containing ".." that resolves to the standard file is still rejected. Without this a
			// backup could overwrite the standard settings file.
			if( string.Equals( Path.GetFullPath(filePath), Path.GetFullPath(GlobalSettingsFile.defaultFilePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase ) )
				throw new ArgumentException(
					"Specified backup file path is equivalent to the standard file path", nameof(filePath)
				);
			return WriteSettingsToFile( settings, filePath );
		}

		/// <summary>
		/// Shared by the standard write and the backup write; serialization failures are turned
		/// into a false result after printing the exception.
		/// </summary>
		static bool WriteSettingsToFile( GlobalSettings settings , string filePath )
		{
			try
			{
				FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer( settings, filePath );
				return true;
			}
			catch( Exception exc )
			{
				Console.WriteLine(
					"Error: encountered exception writing global settings to {0}:\n{1}", filePath, exc
				);
			}
			return false;
		}
	}
}
