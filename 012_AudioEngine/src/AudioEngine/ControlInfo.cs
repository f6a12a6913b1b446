/*
 * Tracks the firmware of six D124 card slots on one connection and offers a shared export of the
 * D124 update file. The constructor reads the required version from a text file beside the
 * executable, builds one version display per slot, creates the static export function on first use
 * and registers EditTextFile for activator 63. Each callback takes one reported version per slot
 * and compares it with the required version to choose that slot's status. The export copies the
 * .pof file to the first ready removable drive and reports progress through popups.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class D124CardFirmwareUpdater
	{
		private const string activeDirectory = "Firmware124";
		private const string tempInfo = "Firmware124_version.txt";
		private const string laneAvailable = "Firmware124.pof";
		private const int previousRunning = 6;

		private static readonly SeverityTraceSource globalName = new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

		private readonly uint columnWidth;
		private readonly string parentOutline;
		private readonly ServerType[] configurationInfo = new ServerType[previousRunning];

		/// <summary>
		/// Static, so one export function serves every updater instance; only the first constructor
		/// call creates it.
		/// </summary>
		private static ViewSerializer configSource;

		public D124CardFirmwareUpdater(Connection connection)
		{
			// Read once per instance; 0 means no usable version file, which EditTextFile reports
			// as a missing update file for every slot.
			columnWidth = DetachDirectory();
			parentOutline = connection.DisplayName;

			foreach (var distributionTypeIndex in Enumerable.Range(0, previousRunning))
			{
				configurationInfo[distributionTypeIndex] = new ServerType(connection.DspRedundancyRank.ToString(), distributionTypeIndex, this);
			}

			if (configSource == null)
			{
				configSource = new ViewSerializer();
			}

			connection.AddActivator(63, EditTextFile);
		}

		private void EditTextFile(ConnectionConverter optionId)
		{
			foreach (var distributionTypeIndex in Enumerable.Range(0, previousRunning))
			{
				// SaveStub is called once per slot, so results are assigned to slots in call
				// order.
				var requiredNetworkOutput = optionId.SaveStub();

				// Checked first, so a missing version file overrides any reported value, including
				// 0.
				if (columnWidth == 0)
				{
					configurationInfo[distributionTypeIndex].PrintForm(requiredNetworkOutput.ToString(), "", "Error: Missing update file", false);
				}
				else if (requiredNetworkOutput == 0)
				{
					// A reported 0 sends a version list built without entries instead of a status
					// line.
					configurationInfo[distributionTypeIndex].SaveIcon();
				}
				else
				{
					// For example, a slot reporting 5 against a required 7 shows "Update required"
					// with the flag set, while 7 against 7 shows "Up to date".
					var updateRequired = requiredNetworkOutput != columnWidth;
					var statusText = updateRequired ? "Update required (refer to install notes)" : "Up to date";

					configurationInfo[distributionTypeIndex].PrintForm(requiredNetworkOutput.ToString(), columnWidth.ToString(), statusText, updateRequired);
				}
			}
		}

		/// <summary>
		/// Parses the second line of the version file as an unsigned integer, skipping the first;
		/// returns 0 when update-file access is off, the line is missing, or opening or parsing
		/// throws.
		/// </summary>
		private static uint DetachDirectory()
		{
			uint requiredNetworkOutput = 0;

			if (ProcessUtil.AccessUpdateFiles)
			{
				string versionPath = Path.Combine(ProcessUtil.ExecutableDirectory, activeDirectory, tempInfo);

				try
				{
					using (var streamReader = new StreamReader(versionPath))
					{
						streamReader.ReadLine();
						string versionLine = streamReader.ReadLine();

						if (versionLine != null)
						{
							requiredNetworkOutput = uint.Parse(versionLine);
						}
					}
				}
				catch (Exception ex)
				{
					globalName.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionPath, ex.Message);
					requiredNetworkOutput = 0;
				}
			}

			return requiredNetworkOutput;
		}

		/// <summary>
		/// Version display for one slot; its index is the assigner index and, plus one, the card
		/// number in the label.
		/// </summary>
		private class ServerType : AssignerFunction
		{
			private readonly D124CardFirmwareUpdater timerCollection;

			public ServerType(string dspRedundancyRank, int index, D124CardFirmwareUpdater outer)
			: base(dspRedundancyRank + "DspD124CardVersionData", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), index, DisplayAs.DisplayAsVersionData, null, InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
			{
				timerCollection = outer;
			}

			public void SaveIcon()
			{
				SendToDisplays(new VersionListValueEventArgs());
			}

			public void PrintForm(string requiredNetworkOutput, string systemDescription, string habitText, bool systemId)
			{
				// With a display name of "DSP 1" and index 0 the label reads "DSP 1 D124 Card 1".
				var pan = new VersionListValueEventArgs(new[]
				{
				    new VersionData(string.Format("{0} {1} {2}", timerCollection.parentOutline, "D124 Card", Index + 1), requiredNetworkOutput, systemDescription, habitText, systemId)
				});

				SendToDisplays(pan);
			}

			protected override void Input(ValueEventArgs e) { }
		}

		private class ViewSerializer : AssignerFunction
		{
			private const string captionPrinter = "Firmware\\D124";

			public ViewSerializer() : base("D124CardFirmwareUpdate", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, DisplayAs.DisplayAsUpdateProgress, null, InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true) { }

			protected override void Input(ValueEventArgs e)
			{
				globalName.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");

				DeployControl(true, "Beginning D124 firmware export", 0);

				// Only the first ready removable drive found is used; others are ignored.
				var drive = DriveInfo.GetDrives().FirstOrDefault(driveInfo => driveInfo.DriveType == DriveType.Removable && driveInfo.IsReady);

				if (drive == null)
				{
					DeployControl(false, "Could not find a removable drive to export to", 0);
					return;
				}

				try
				{
					var directory = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, captionPrinter);

					if (!Directory.Exists(directory))
					{
						Directory.CreateDirectory(directory);
					}

					var sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, activeDirectory, laneAvailable);
					var destinationFile = Path.Combine(directory, laneAvailable);

					// File.Copy without an overwrite flag throws when the target exists, so an
					// older export is deleted first.
					if (File.Exists(destinationFile))
					{
						File.Delete(destinationFile);
					}

					File.Copy(sourceFile, destinationFile);

					DeployControl(false, "Firmware export finished", 100);
				}
				catch (Exception ex)
				{
					// Any IO failure, such as a missing source file or a write-protected drive,
					// ends with a failed popup at 0 and a traced exception.
					DeployControl(false, "Firmware export failed", 0);
					globalName.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
				}
			}

			/// <summary>
			/// In this export only the opening message passes true; each final message passes
			/// false, with 100 on success or 0 on failure.
			/// </summary>
			private void DeployControl(bool checkpoint, string presetSet, int passwordInfo)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(checkpoint, presetSet, passwordInfo));
			}
		}
	}
}
