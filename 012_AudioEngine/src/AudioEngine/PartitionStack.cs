/*
 * Reports the DSP120 card firmware state and exports its firmware file to a removable drive. The
 * constructor reads the required version from a version file beside the executable and shows a
 * no-current-version entry. RegisterReference later stores the card's revision and version and
 * refreshes the version display, and PublishQueue resets it. Two nested AssignerFunctions carry
 * the work: a display-only one for the version list, and one whose input triggers the export with
 * progress popups.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	/// <summary>
	/// Implementation of the DSP120 card update user action and version data
	/// </summary>

	internal sealed class PartitionStack : DspSoundCardFirmwareUpdater
	{
		/// <summary>
		/// The export directory is relative to the removable drive's export root, while the
		/// firmware and version files live in FirmwareDirName beside the executable.
		/// </summary>
		private const string
			ExportDirName = "Firmware\\D120",
			FirmwareDirName = "Firmware120",
			FirmwareFileName = "MADIMax_5CGXFC9E7F31C8N_D120.pof",
			VersionFileName = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

		private readonly VersionDataFunction versionData;
		private readonly FirmwareExportFunction firmwareExport;
		private readonly string cardName;

		private uint requiredVersion;

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("Dsp120CardFirmwareUpdater");

		public PartitionStack(string namePrefix, string cardName)
		{
			this.cardName = cardName; // needed for trace

			CurrentVersion = 0;
			HardwareRevision = 0;
			ReadRequiredVersion();
			versionData = new VersionDataFunction(namePrefix, this);
			// Until RegisterReference is called, the display shows the no-current-version error.
			versionData.SetNoCurrentVersion();

			firmwareExport = new FirmwareExportFunction(namePrefix, this);
		}

		/// <summary>
		/// Check order matters: a missing required version is reported even when the card has a
		/// valid version, and only then are current versions 0 and 1 treated as absent. Current 5
		/// with required 5 gives up to date, and current 4 with required 5 sets the update flag,
		/// with both numbers formatted in invariant culture.
		/// </summary>
		internal override void RegisterReference(uint revision, uint version)
		{
			HardwareRevision = revision;
			CurrentVersion = version;
			// This error is final: the comparison below is skipped when there is no required
			// version.
			if (requiredVersion == 0)
			{
				versionData.SetVersionData("", "", "Error: Missing update file", false);
				return;
			}
			if (CurrentVersion == 0 || CurrentVersion == 1)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					cardName + " 120 card firmware current version is missing: " + CurrentVersion);
				versionData.SetVersionData("", "",
														"Error: No current version", false);
				return;
			}
			// set the version data
			var cc = CultureInfo.InvariantCulture;
			var currentVersion = CurrentVersion.ToString(cc);
			var requiredVersionText = requiredVersion.ToString(cc);
			if (CurrentVersion == requiredVersion)
				versionData.SetVersionData(currentVersion, requiredVersionText, "Up to date", false);
			else
				// set the version data including update patch prompt
				versionData.SetVersionData(currentVersion, requiredVersionText,
														"Update required (refer to install notes)", true);
		}

		internal override void PublishQueue()
		{
			versionData.SetNoCurrentVersion();
		}

		private void ReadRequiredVersion()
		{
			// Stays 0 when update files are not accessible, the file is missing, it has no second
			// line, or the second line does not parse. Exceptions are logged rather than thrown.
			requiredVersion = 0;
			if (ProcessUtil.AccessUpdateFiles)
			{
				var versionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirName, VersionFileName);
				try
				{
					using (var sr = new StreamReader(versionFilePath))
					{
						// first line is the firmware name
						sr.ReadLine();
						var line = sr.ReadLine();
						if (line != null) requiredVersion = uint.Parse(line);
					}
				}
				catch (Exception e)
				{
					Log.TraceEvent(TraceEventType.Error, 0,
						"ReadRequiredVersions: file '{0}' failed with '{1}'", versionFilePath, e.Message);
				}
			}
		}

		/// <summary>
		/// Display-only function: InputValidity.NoneValid and an empty Input mean it only pushes a
		/// one-entry version list named from the owner's cardName.
		/// </summary>
		private sealed class VersionDataFunction : AssignerFunction
		{
			private readonly PartitionStack owner;

			public VersionDataFunction(string namePrefix, PartitionStack owner)
				: base(namePrefix + "Dsp120CardVersionData", AssignerRegularity.ArbitraryRegular,
				       0, 0, DisplayAs.VersionList, null, InputValidity.NoneValid,
				       OutputValidity.Normal, DisplayUnits.NumberOnly, LedColourType.Red, true)
			{
				this.owner = owner;
			}

			public void SetNoCurrentVersion()
			{
				SetVersionData("", "", "Error: No current version", false);
			}

			public void SetVersionData(string currentVersion, string requiredVersion, string status, bool updateRequired)
			{
				var arg = new VersionListValueEventArgs(
					new[]
						{
							new VersionData(
								owner.cardName + " 120 Card",
								currentVersion,
								requiredVersion,
								status,
								updateRequired)
						});
				SendToDisplays(arg);
			}

			protected override void Input(ValueEventArgs e) { }
		}

		private sealed class FirmwareExportFunction : AssignerFunction
		{
			private readonly PartitionStack owner;

			public FirmwareExportFunction(string namePrefix, PartitionStack owner)
				: base(namePrefix + "Dsp120CardFirmwareUpdate", AssignerRegularity.ArbitraryRegular, 0, 0,
				       DisplayAs.ProgressPopup, null,
				       InputValidity.AllValid, OutputValidity.Normal,
				       DisplayUnits.NumberOnly, LedColourType.Red, true)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Any input starts the export. The popup is opened active, and each exit path closes
			/// it with active false, at 100 on success or 0 on failure.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
						"User requested D120 card firmware export.");
				SendProgress(true, "Beginning D120 firmware export", 0); // progress started
				var driveInfos = DriveInfo.GetDrives();
				// Takes the first removable drive in GetDrives order, and any other removable
				// drives are ignored.
				var removableDrive = driveInfos.FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
				if (removableDrive == null)
				{
					SendProgress(false, "Could not find a removable drive to export to", 0); // progress ended
					return;
				}
				try
				{
					// The folder is named after the required version, so with requiredVersion 7
					// the file goes under the export root in Firmware\D120\7. A required version
					// of 0 yields a folder named 0.
					var directoryPath = Path.Combine(removableDrive.Name,
					                                 SystemFilePaths.ExportRootDirName,
					                                 ExportDirName,
					                                 owner.requiredVersion.ToString(CultureInfo.InvariantCulture));
					if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
					var currentFile = Path.Combine(ProcessUtil.ExecutableDirectory,
					                               FirmwareDirName,
					                               FirmwareFileName);
					var targetFile = Path.Combine(directoryPath, FirmwareFileName);
					// don't check for overwrite as this action was initiated by the user
					if (File.Exists(targetFile)) File.Delete(targetFile);
					File.Copy(currentFile, targetFile);
					SendProgress(false, "Firmware export finished", 100); // progress finished
				}
				catch (Exception err)
				{
					SendProgress(false, "Firmware export failed", 0); // progress ended badly
					Log.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", err);
				}
			}

			private void SendProgress(bool active, string message, int percent)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(active, message, percent));
			}
		}
	}
}
