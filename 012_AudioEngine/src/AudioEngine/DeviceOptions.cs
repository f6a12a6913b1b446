/*
 * Tracks the firmware of one D120 sound card and offers an export of its update file. The
 * constructor reads the required version once from a text file beside the executable. It then
 * creates a version display, initially showing not connected, and an export function.
 * DisconnectPackage receives the card's hardware variant and current version and picks a status
 * line; SelectAddin reports the connection as lost. The export copies the .pof file into a folder
 * named after the required version on a removable drive.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal sealed class DeviceOptions : DspSoundCardFirmwareUpdater
	{
		#region Variables

		private const string activeDirectory = @"Firmware\D120";
		private const string userDirectory = "Firmware120";
		private const string serverFile = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
		private const string globalAudio = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

		private static readonly SeverityTraceSource reasonInfo = new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);

		/// <summary>
		/// Required version from the version file; only CopyControl writes it, and 0 means the file
		/// was unavailable or unreadable.
		/// </summary>
		private uint pathAvailable;
		private readonly StubStack userDataHeader;
		private readonly NodeContext previousName;
		private readonly string managerSet;

		#endregion

		#region Constructor

		public DeviceOptions(string previousRunning, string nameOnLine)
		{
			managerSet = nameOnLine;

			// Both stay unknown until DisconnectPackage reports the card.
			CurrentVersion = 0;
			HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Unknown;

			// Called only here, so the required version is never reread after construction.
			CopyControl();

			userDataHeader = new StubStack(previousRunning, this);
			userDataHeader.PrintForm(string.Empty, string.Empty, "Error: Not connected", false);
			previousName = new NodeContext(previousRunning, this);
		}

		#endregion

		#region Properties

		uint RequiredVersion
		{
			get { return pathAvailable; }
			set { pathAvailable = value; }
		}

		private string DspDisplayName
		{
			get { return managerSet; }
		}

		#endregion

		#region Overrides of DspSoundCardFirmwareUpdater

		/// <summary>
		/// Checks run in a fixed order: unsupported variant, missing version file, missing current
		/// version, then comparison. The first that applies sets the status and returns. The
		/// variant and version are stored before any check, even when they are rejected.
		/// </summary>
		internal override void DisconnectPackage(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant parentRule, uint ignoreContext)
		{
			HardwareVariant = parentRule;
			CurrentVersion = ignoreContext;

			if (parentRule != ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D120Card)
			{
				reasonInfo.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + HardwareVariant.ToDescription());
				userDataHeader.PrintForm(string.Empty, string.Empty, "Error: No current version", false);
				return;
			}

			if (RequiredVersion == 0)
			{
				userDataHeader.PrintForm(string.Empty, string.Empty, "Error: Missing update file", false);
				return;
			}

			// Both 0 and 1 count as no current version.
			if (CurrentVersion == 0 || CurrentVersion == 1)
			{
				reasonInfo.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " 120 card firmware current version is missing: " + CurrentVersion);
				userDataHeader.PrintForm(string.Empty, string.Empty, "Error: No current version", false);
				return;
			}

			var systemDescription = CurrentVersion.ToString(CultureInfo.InvariantCulture);
			var defaultDisplay = RequiredVersion.ToString(CultureInfo.InvariantCulture);

			// For example, current 12 with required 12 shows "Up to date", while 11 against 12
			// sets the flag and asks the user to export.
			if (CurrentVersion == RequiredVersion)
			{
				userDataHeader.PrintForm(systemDescription, defaultDisplay, "Up to date", false);
				return;
			}

			userDataHeader.PrintForm(systemDescription, defaultDisplay, "Press and hold button to export update file", true);
		}

		/// <summary>
		/// Only the display changes; HardwareVariant and CurrentVersion keep their last values.
		/// </summary>
		internal override void SelectAddin()
		{
			userDataHeader.PrintForm(string.Empty, string.Empty, "Error: Connection lost", false);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Parses the second line of the version file as an unsigned integer, skipping the first;
		/// if access is off, the line is missing or anything throws, RequiredVersion stays 0.
		/// </summary>
		private void CopyControl()
		{
			RequiredVersion = 0;

			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				string versionPath = Path.Combine(ProcessUtil.ExecutableDirectory, userDirectory, globalAudio);

				try
				{
					using (var streamReader = new StreamReader(versionPath))
					{
						streamReader.ReadLine();
						string versionLine = streamReader.ReadLine();

						if (versionLine != null)
						{
							RequiredVersion = uint.Parse(versionLine);
						}
					}
				}
				catch (Exception ex)
				{
					reasonInfo.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionPath, ex.Message);
				}
			}
		}

		#endregion

		/// <summary>
		/// Single version display labelled with the DSP display name followed by " 120 Card".
		/// </summary>
		private sealed class StubStack : AssignerFunction
		{
			private readonly DeviceOptions captionID;

			public StubStack(string previousRunning, DeviceOptions captionID)
				: base(previousRunning + "Dsp120CardVersionData", AssignerRegularity.Unrestricted, 0, 0, DisplayAs.EventListPacket, null, InputValidity.FirmwareR2File, OutputValidity.None, DisplayUnits.None, LedColourType.Static, true)
			{
				this.captionID = captionID;
			}

			public void PrintForm(string requiredNetworkOutput, string systemDescription, string habitText, bool systemId)
			{
				var pan = new VersionListValueEventArgs(new[]
				{
				    new VersionData(captionID.DspDisplayName + " 120 Card", requiredNetworkOutput, systemDescription, habitText, systemId)
				});

				SendToDisplays(pan);
			}

			protected override void Input(ValueEventArgs e) { }
		}

		/// <summary>
		/// Export function: on input copies the D120 .pof from the executable's firmware folder to
		/// a removable drive and reports progress popups.
		/// </summary>
		private sealed class NodeContext : AssignerFunction
		{
			private readonly DeviceOptions parentTimer;

			public NodeContext(string previousRunning, DeviceOptions parentCaption)
				: base(previousRunning + "Dsp120CardFirmwareUpdate", AssignerRegularity.Unrestricted, 0, 0, DisplayAs.EventListUpdateFn, null, InputValidity.NonRetriggerTrue, OutputValidity.None, DisplayUnits.None, LedColourType.Static, true)
			{
				this.parentTimer = parentCaption;
			}

			protected override void Input(ValueEventArgs e)
			{
				reasonInfo.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");

				DeployControl(true, "Beginning D120 firmware export", 0);

				// The first removable drive is taken whether or not it is ready; failures writing
				// to it end up in the catch below.
				var drive = DriveInfo.GetDrives().FirstOrDefault(driveInfo => driveInfo.DriveType == DriveType.Removable);

				if (drive == null)
				{
					DeployControl(false, "Could not find a removable drive to export to", 0);
					return;
				}

				try
				{
					// The folder ends with the required version, so required 12 gives
					// Firmware\D120\12 under the export root; with no version file the folder is
					// named 0.
					var directory = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, activeDirectory, parentTimer.RequiredVersion.ToString(CultureInfo.InvariantCulture));

					if (!Directory.Exists(directory))
					{
						Directory.CreateDirectory(directory);
					}

					var sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, userDirectory, serverFile);
					var destinationFile = Path.Combine(directory, serverFile);

					// Deleted first because File.Copy without an overwrite flag throws when the
					// target exists.
					if (File.Exists(destinationFile))
					{
						File.Delete(destinationFile);
					}

					File.Copy(sourceFile, destinationFile);

					DeployControl(false, "Firmware export finished", 100);
				}
				catch (Exception ex)
				{
					// Any failure ends with a failed popup at 0 and a traced exception.
					DeployControl(false, "Firmware export failed", 0);
					reasonInfo.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
				}
			}

			private void DeployControl(bool checkpoint, string presetSet, int passwordInfo)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(checkpoint, presetSet, passwordInfo));
			}
		}
	}
}
