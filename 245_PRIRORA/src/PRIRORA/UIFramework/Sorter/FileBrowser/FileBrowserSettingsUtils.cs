using System;
using System.Diagnostics;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.UIFramework.Sorter.FileBrowser
{
	/// <summary>UIFramework specific implementation of <see cref="BaseSorterUtils"/></summary>
	public sealed class FileBrowserSettingsUtils : BaseSorterUtils
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FileBrowserSettingsUtils");
		/// <summary>
		/// Eagerly built during static initialization, so reading the config file happens the first
		/// time this type is touched.
		/// </summary>
		private static readonly FileBrowserSettingsUtils instance = new FileBrowserSettingsUtils();
		private readonly FileBrowserUserSettingsFileManager settingsFileManager = FileBrowserUserSettingsFileManager.Instance;
		private readonly FileBrowserUserSettings userSettings;

		private FileBrowserSettingsUtils()
		{
			try
			{
				// The manager already catches its own exceptions and returns null; this catch only
				// covers anything escaping it.
				userSettings = settingsFileManager.ReadFromConfigFile();
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "FileBrowserSettingsUtils: Failed to read from config file with {0}", ex);
			}
			// Covers both a missing or unreadable file and a file whose nested settings were
			// absent. After this, BaseSorterUserSettings is never null.
			if (userSettings == null)
			{
				userSettings = new FileBrowserUserSettings {BaseSorterUserSettings = new BaseSorterUserSettings()};
			}
			else if (userSettings.BaseSorterUserSettings == null)
			{
				userSettings.BaseSorterUserSettings = new BaseSorterUserSettings();
			}
			// Shares the same object with the base class, so changes made through
			// SetSortingUserProperty are written out by
			// WriteSortingUserSettingsToConfigurationFile.
			BaseSorterUserSettings = userSettings.BaseSorterUserSettings;
		}

		/// <summary>
		/// The singleton instance of this class
		/// </summary>
		public static FileBrowserSettingsUtils Instance
		{
			get { return FileBrowserSettingsUtils.instance; }
		}

		/// <summary>
		/// Persists all sorting-specific user settings
		/// </summary>
		/// <param name="newUserSettings">The settings to write; the current settings if <code>null</code></param>
		/// <returns><code>true</code> if writing to user-specific config file succeeded, <code>false</code> on exceptions</returns>
		public bool WriteSortingUserSettingsToConfigurationFile(FileBrowserUserSettings newUserSettings = null)
		{
			// With no argument the shared in-memory settings are written, including every sorter's
			// key.
			var settingsToWrite = newUserSettings ?? userSettings;
			return settingsFileManager.WriteToConfigFile(settingsToWrite);
		}
	}
}
