/*
 * Tracks the firmware versions of six cards on one connection and lets a user export the firmware
 * file. The constructor reads the required version from a text file, builds one display entry per
 * card and registers IncreasePlugin for message 63. Each such message carries six card versions,
 * which are compared with the required one and published. A static export function, shared by all
 * instances, copies the firmware file to a removable drive.
 */
namespace AudioEngine
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.TempestUtils;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	using PRIRORA.NetworkTypes;

	using PRIRORA.TalbeVik;


	class ToolbarHelper
	{
		static readonly SeverityTraceSource trace = new SeverityTraceSource("D124CardFirmwareUpdater", System.Diagnostics.SourceLevels.Information);
		
		const string FirmwareFolder = "Firmware124";
		/// <summary>
		/// The derived names are Firmware124_version.txt and Firmware124.pof, both looked up in the
		/// Firmware124 folder under the executable directory.
		/// </summary>
		const string VersionFileName = FirmwareFolder + "_version.txt";
		const string FirmwareFileName = FirmwareFolder + ".pof";
		const int CardCount = 6;

		readonly uint requiredVersion;
		readonly string displayName;

		private static DeploymentToken firmwareExporter;

		/// <summary>
		/// Reads exactly six uints, one per card in index order, whatever the message size. A card
		/// reporting 5 against a required 7 gets Update required with updating allowed, while 7
		/// against 7 gets Up to date.
		/// </summary>
		private void IncreasePlugin(PluginSettings message)
		{
			foreach (int instance in Enumerable.Range(0, CardCount))
			{
				uint sdVersion = message.SaveEditor(); // product version of the connector card

				// Is the update file missing
				if (requiredVersion == 0)
					cardVersions[instance].AllocateSymbol(sdVersion.ToString(), "", "Error: Missing update file", false);
					// Is updating disabled?
				else
					if (sdVersion == 0)
						cardVersions[instance].CheckDeployment(); // Connection Status = Unknown
					else
					{
						bool updateRequired = sdVersion != requiredVersion;
						string needsUpdate = updateRequired ? "Update required (refer to install notes)" : "Up to date";

						cardVersions[instance].AllocateSymbol(sdVersion.ToString(), requiredVersion.ToString(), needsUpdate, updateRequired);
					}
			}
		}

		private readonly StubInvoker[] cardVersions = new StubInvoker[CardCount];

		/// <summary>
		/// Read the required Firmware124 version from the file
		/// </summary>
		/// <returns>
		/// A valid D124 card firmware version (i.e. greater than zero) or 0 if it can't be obtained.
		/// </returns>
		static uint ClearView()
		{
			// Returns 0 without touching the disk when AccessUpdateFiles is false. Otherwise the
			// second line is parsed, so a second line of 42 yields 42. A missing second line
			// leaves 0, and any open or parse failure, including non-numeric or negative text, is
			// logged and gives 0.
			uint version = 0;

			if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
			{
				string versionFilePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, ToolbarHelper.FirmwareFolder, ToolbarHelper.VersionFileName);

				try
				{
					using (StreamReader reader = new StreamReader(versionFilePath))
					{
						//we don't actually need the firmware filename
						reader.ReadLine();

						string versionLine = reader.ReadLine();

						if (versionLine != null)
						{
							version = uint.Parse(versionLine);
						}
					}
				}
				catch (Exception exception)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionFilePath, exception.Message);
					version = 0;
				}
			}

			return version;
		}

		public ToolbarHelper(Connection connection)
		{
			// Read once per instance, so later edits to the version file are not seen by this
			// object.
			requiredVersion = ClearView();
			displayName = connection.DisplayName;

			foreach (int instance in Enumerable.Range(0, CardCount))
				cardVersions[instance] = new StubInvoker(connection.DspRedundancyRank.ToString(), instance, this);

			// Only the first helper constructed creates the exporter; later ones reuse it.
			if (firmwareExporter == null)
			{
				firmwareExporter = new DeploymentToken();
			}

			connection.ConnectFunction(63, IncreasePlugin);
		}

		class StubInvoker : AssignerFunction
		{
			private readonly ToolbarHelper owner;

			public StubInvoker(string prefix, int index, ToolbarHelper helper) : base(prefix + "DspD124CardVersionData",
					AssignerRegularity.ProductModel,
					AssignerRegularityHelper.Min(AssignerRegularity.ProductModel),
					index,
					DisplayAs.PlugDataVersion,
					null,
					InputValidity.True,
					OutputValidity.True,
					DisplayUnits.number,
					0,
					true)
			{
				owner = helper;
			}
			public void CheckDeployment()
			{
				SendToDisplays(new VersionListValueEventArgs());
			}

			public void AllocateSymbol(string version, string required, string description, bool allowUpdate)
			{
				// The model text numbers cards from one, so index 0 on a connection named Desk A
				// shows Desk A D124 Card 1.
				var vvea = new VersionListValueEventArgs(new[]
				{
					new VersionData(string.Format("{0} {1} {2}", owner.displayName, "D124 Card", Index + 1), //Model
						version, //Version
						required, //Required
						description, //Description
						allowUpdate, //AllowUpdate
						"Update", 0, 0, 0, null)
				});
				SendToDisplays(vvea);
			}
			/// <summary>
			/// Written values are ignored, so these entries are display-only.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
			}
		}

		private class DeploymentToken : AssignerFunction
		{
			private const string nameSet = @"Firmware\D124";

			public DeploymentToken() : base("D124CardFirmwareUpdate",
					AssignerRegularity.ProductModel,
					AssignerRegularityHelper.Min(AssignerRegularity.ProductModel),
					0,
					DisplayAs.FirmwareExporter,
					null,
					InputValidity.False,
					OutputValidity.True,
					DisplayUnits.number,
					0,
					true)
			{
			}
			protected override void Input(ValueEventArgs e)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");

				BuildEditor(true, "Beginning D124 firmware export", 0);
				// Takes the first removable drive GetDrives reports; if there is none, the popup
				// closes with an error and nothing is copied.
				DriveInfo flashDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
				if (flashDrive == null)
				{
					BuildEditor(false, "Could not find a removable drive to export to", 0);
					return;
				}

				try
				{
					//Paths
					string flashPath = Path.Combine(flashDrive.Name, SystemFilePaths.ProductExportRootDirName, nameSet);
					if (!Directory.Exists(flashPath)) Directory.CreateDirectory(flashPath);

					//Get file paths
					string source = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareFolder, FirmwareFileName);
					
					string destination = Path.Combine(flashPath, FirmwareFileName);
					// The old copy is deleted first because File.Copy without overwrite throws
					// when the destination exists.
					if (File.Exists(destination))
						File.Delete(destination);
					File.Copy(source, destination);

					BuildEditor(false, "Firmware export finished", 100);
				}
				catch (Exception exception)
				{
					// Any failure, such as a missing source file, closes the popup with a failure
					// message and traces the whole exception.
					BuildEditor(false, "Firmware export failed", 0);
					trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", exception);
				}
			}

			private void BuildEditor(bool active, string message, int progress)
			{
				SendToDisplays(new ProgressPopupValueEventArgs(active, message, progress));
			}
		}
	}

}
