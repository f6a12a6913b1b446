/*
 * Reads the required firmware version for a 120 card and compares it with the version the hardware
 * reports. The result is published to displays through two nested assigner functions, one for
 * version rows and one for a firmware export button. The constructor reads the required version
 * from a text file beside the executable, then creates the version function and shows a "no
 * current version" row. ResolveDockingPane is called with each reported revision and version. The
 * export copies the firmware image to the first ready removable drive.
 */
namespace AudioEngine
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;

	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	internal sealed class ConnectionSerializer : ContextService
	{
		private readonly VersionDataFunction versionData;
		private readonly FirmwareUpdateFunction firmwareUpdate;
		private readonly String deviceName;

		public ConnectionSerializer(String prefix, String deviceName)
		{
			this.deviceName = deviceName;
			this.CurrentVersion = 0;
			this.HardwareRevision = 0;
			// RequiredVersion stays 0 if the file is absent, unreadable or unparsable, which
			// ResolveDockingPane reports as a missing update file.
			this.ReadRequiredVersion();

			this.versionData = new VersionDataFunction(prefix, this);
			// Shows a placeholder row until the hardware reports a version.
			this.versionData.ShowNoVersion();

			this.firmwareUpdate = new FirmwareUpdateFunction(prefix, this);
		}

		private static readonly TraceSource trace =
			new SeverityTraceSource("Dsp120CardFirmwareUpdater", true);

		private UInt32 requiredVersion;

		private const String exportFolder = "Firmware\\D120";
		private const String firmwareFolder = "Firmware120";

		private const String firmwareImageFile = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
		private const String firmwareVersionFile = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";

		internal UInt32 RequiredVersion { get => this.requiredVersion; private set => this.requiredVersion = value; }

		internal String HideMethod => this.deviceName;

		internal override sealed void ResolveDockingPane(UInt32 hardwareRevision, UInt32 currentVersion)
		{
			this.HardwareRevision = hardwareRevision;
			this.CurrentVersion = currentVersion;

			// Zero means no usable required version was read, so no comparison is made.
			if (this.RequiredVersion == 0)
			{
				this.versionData.SendVersion(String.Empty, String.Empty, "Error: Missing update file", false);
				return;
			}

			// Reported versions 0 and 1 both count as no version. With a required version of 5, a
			// current version of 1 gives an error row rather than "Update required".
			if (this.CurrentVersion == 0 || this.CurrentVersion == 1)
			{
				trace.TraceEvent(TraceEventType.Error, 0, this.HideMethod + " 120 card firmware current version is missing: " + this.CurrentVersion);
				this.versionData.SendVersion(String.Empty, String.Empty, "Error: No current version", false);
				return;
			}

			var currentVersionText = this.CurrentVersion.ToString(CultureInfo.InvariantCulture);
			var requiredVersionText = this.RequiredVersion.ToString(CultureInfo.InvariantCulture);

			// Only exact equality counts as up to date. A current version of 7 against a required
			// 5 is still flagged as update required.
			if (this.CurrentVersion == this.RequiredVersion)
			{
				this.versionData.SendVersion(currentVersionText, requiredVersionText, "Up to date", false);
			}
			else
			{
				this.versionData.SendVersion(currentVersionText, requiredVersionText, "Update required (refer to install notes)", true);
			}
		}

		internal override sealed void CheckMenuItem() => this.versionData.ShowNoVersion();

		private void ReadRequiredVersion()
		{
			this.RequiredVersion = 0;

			// When AccessUpdateFiles is false the file is never read and RequiredVersion remains
			// 0.
			if (ProcessUtil.AccessUpdateFiles)
			{
				var versionFileName = Path.Combine(ProcessUtil.ExecutableDirectory, firmwareFolder, firmwareVersionFile);

				try
				{
					using (var versionFile = new StreamReader(versionFileName))
					{
						versionFile.ReadLine(); // Ignore the file comment
						// The version must be on the second line. A one-line file leaves
						// RequiredVersion at 0, and a non-numeric line throws, which is then
						// logged.
						var version = versionFile.ReadLine();
						if (version != null)
						{
							this.RequiredVersion = UInt32.Parse(version);
						}
					}
				}
				catch (Exception ex)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionFileName, ex.Message);
				}
			}
		}

		/// <summary>
		/// Display-only function that ignores any input. Every row it sends is labelled with the
		/// owner's device name followed by " 120 Card".
		/// </summary>
		private sealed class VersionDataFunction : AssignerFunction
		{
			private readonly ConnectionSerializer owner;

			public VersionDataFunction(String prefix, ConnectionSerializer owner)
				: base(prefix + "Dsp120CardVersionData",
				AssignerRegularity.SDebug, 0, 0, DisplayAs.Dsp120CardVersionInfo)
			{
				this.owner = owner;
			}

			public void ShowNoVersion() => this.SendVersion(String.Empty, String.Empty, "Error: No current version", false);

			public void SendVersion(String currentVersion, String requiredVersion, String status, Boolean updateRequired)
			{
				VersionListValueEventArgs args = new VersionListValueEventArgs(
					new VersionData[] { new VersionData(this.owner.HideMethod + " 120 Card", currentVersion, requiredVersion, status, updateRequired) }
					);
				this.SendToDisplays(args);
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}

		/// <summary>
		/// Button function whose Input runs a full export on each event.
		/// </summary>
		private sealed class FirmwareUpdateFunction : AssignerFunction
		{
			private readonly ConnectionSerializer owner;

			public FirmwareUpdateFunction(String prefix, ConnectionSerializer owner)
					: base(prefix + "Dsp120CardFirmwareUpdate",
					AssignerRegularity.SDebug, 0, 0, DisplayAs.Dsp120CardVersionUpdateButton,
					inputValidity: InputValidity.Event)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Sends a busy progress message first. It then ends with an idle message: failure if
			/// no drive is found or any step throws, completion at 100 percent otherwise.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceInformation("User requested D120 card firmware export.");

				this.SendProgress(true, "Beginning D120 firmware export", 0);

				var driveInfo = DriveInfo.GetDrives();
				// Only the first ready removable drive found is used.
				var destinationDrive = driveInfo.FirstOrDefault(drive => drive.DriveType == DriveType.Removable && drive.IsReady);

				if (destinationDrive == null)
				{
					this.SendProgress(false, "Could not find a removable drive to export to", 0);
					return;
				}

				try
				{
					// The destination path ends in Firmware\D120 followed by the required version.
					// A required version of 5 gives a folder named 5, and 0 gives a folder named
					// 0.
					var dstDir = Path.Combine(destinationDrive.Name, Utils.PaneTokenStubLoader.CloneServer, exportFolder, this.owner.RequiredVersion.ToString(CultureInfo.InvariantCulture));
					if (!Directory.Exists(dstDir))
					{
						Directory.CreateDirectory(dstDir); //create a new directory
					}

					var srcPath = Path.Combine(ProcessUtil.ExecutableDirectory, firmwareFolder, firmwareImageFile);
					var dstPath = Path.Combine(dstDir, firmwareImageFile);

					// Deletes any existing image first, because File.Copy without overwrite throws
					// when the destination exists.
					if (File.Exists(dstPath))
					{
						File.Delete(dstPath);
					}

					File.Copy(srcPath, dstPath);
					this.SendProgress(false, "Firmware export finished", 100);
				}
				catch (Exception ex)
				{
					this.SendProgress(false, "Firmware export failed", 0);
					trace.TraceEvent(TraceEventType.Error, 0, $"Could not export firmware with {ex}");
				}
			}

			private void SendProgress(Boolean isBusy, String message, Int32 percent)
			{
				ProgressPopupValueEventArgs args = new ProgressPopupValueEventArgs(isBusy, message, percent);
				this.SendToDisplays(args);
			}
		}
	}
}
