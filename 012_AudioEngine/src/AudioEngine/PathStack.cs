/*
 * Reports the DSP 120 card firmware version against the version required by the update files, and
 * lets the user export the firmware image to a removable drive. The constructor reads the required
 * version, creates the version display showing "Not connected", and creates the export function.
 * JoinMemory stores the card's revision and version and shows whether an update is needed.
 * SaveView shows a lost connection. The export copies the image from the executable's Firmware120
 * folder into a folder named after the required version on the first removable drive.
 */
namespace AudioEngine
{
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	
	internal sealed class PathStack : DspSoundCardFirmwareUpdater
	{

		#region Private/Internal Methods
		#region AddinSite

		private sealed class AddinSite : AssignerFunction
		{
			#region Fields

			private readonly PathStack parentUpdater;

			#endregion

			#region Constructor

			/// <summary>
			/// The name is prefixed with uniqueName, as is the version display's name.
			/// </summary>
			public AddinSite(string name, PathStack parentUpdater)
				: base(name + "Dsp120CardFirmwareUpdate",
					   AssignerRegularity.AssignerRegularity_Unique,
					   0,
					   0,
					   DisplayAs.DisplayAs_Popup,
					   null,
					   InputValidity.InputValidity_FromFunctionText,
					   OutputValidity.OutputValidity_Display,
					   DisplayUnits.DisplayUnits_Na,
					   LedColourType.LedColourType_Undefined,
					   true)
			{
				this.parentUpdater = parentUpdater;
			}

			#endregion

			#region From AssignerFunction
			
			protected override void Input(ValueEventArgs e)
			{
				TraceSeverity.TraceEvent(TraceEventType.Information, 0, "User requested D120 card firmware export.");
				this.SendMessageToDisplays(true, "Beginning D120 firmware export", 0);

				// Takes the first removable drive in GetDrives order. With none, the popup ends
				// with a message and nothing is copied.
				DriveInfo exportDrive = DriveInfo.GetDrives().FirstOrDefault(ld => ld.DriveType == DriveType.Removable);
				if (exportDrive == null)
				{
					this.SendMessageToDisplays(false, "Could not find a removable drive to export to", 0);
					return;
				}

				try
				{
					// Example: drive E:\ and required version 42 give E:\<export
					// root>\Firmware\D120\42. If the version file could not be read, the folder is
					// named 0.
					string exportDir = Path.Combine(exportDrive.Name, SystemFilePaths.ExportRootDirName, FirmwareDirUsed, this.parentUpdater._requiredVersion.ToString(CultureInfo.InvariantCulture));

					if (!Directory.Exists(exportDir))
					{
						Directory.CreateDirectory(exportDir);
					}

					string fromFullFilename = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirRequired, FirmwareFilename);
					string toFullFilename = Path.Combine(exportDir, FirmwareFilename);
					// File.Copy without overwrite throws when the target exists, so an earlier
					// export of the same version is deleted first.
					if (File.Exists(toFullFilename))
					{
						File.Delete(toFullFilename);
					}
					File.Copy(fromFullFilename, toFullFilename);

					this.SendMessageToDisplays(false, "Firmware export finished", 100);
				}
				catch (System.Exception e1)
				{
					// Any failure, such as a missing source image or a drive that cannot be
					// written, ends the popup with a failure message and traces the exception.
					this.SendMessageToDisplays(false, "Firmware export failed", 0);
					TraceSeverity.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", e1);
				}
			}

			#endregion

			#region Private methods

			private void SendMessageToDisplays(bool show, string text, int progress)
			{
				ProgressPopupValueEventArgs msg = new ProgressPopupValueEventArgs(
					show,
					text,
					progress);
				this.SendToDisplays(msg);
			}

			#endregion
		}
		#endregion
		#endregion

		#region Fields

		private uint _requiredVersion;

		private readonly RegistryFactory _dspSoundCardVersionData;
		private readonly AddinSite _dspSoundCardFirmwareUpdate;
		private readonly string productName;
		
		#endregion

		#region Events

		private static readonly SeverityTraceSource TraceSeverity = new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);

		#endregion
		
		#region Constants

		private const string FirmwareDirUsed = @"Firmware\D120";
		private const string FirmwareDirRequired = "Firmware120";
		private const string FirmwareFilename = "MADIMax_5CGXFC9E7F31C8N_D120.pof";
		private const string FirmwareVerRequired = "MADIMax_5CGXFC9E7F31C8N_D120_Version.txt";


		#endregion

		#region Constructor

		public PathStack(string uniqueName, string productName)
		{
			this.productName = productName;
			this.CurrentVersion = 0;
			this.HardwareRevision = 0;
			
			// Must run before JoinMemory or an export, because both read _requiredVersion.
			this.FindRequiredVersion();

			this._dspSoundCardVersionData = new RegistryFactory(uniqueName, this);
			this._dspSoundCardVersionData.SetVersionData("", "", "Error: Not connected", false);

			this._dspSoundCardFirmwareUpdate = new AddinSite(uniqueName, this);
		}
		#endregion

		#region From DspSoundCardFirmwareUpdater
		
		/// <summary>
		/// Stores revision and version first, so the base class holds them even when an error line
		/// is shown.
		/// </summary>
		internal override void JoinMemory(uint hardwareRevision, uint currentVersion)
		{
			this.HardwareRevision = hardwareRevision;
			this.CurrentVersion = currentVersion;

			// 0 means the version file was not accessible, missing or unreadable.
			if (this._requiredVersion == 0)
			{
				this._dspSoundCardVersionData.SetVersionData("", "", "Error: Missing update file", false);
				return;
			}
			// Current versions of 0 and 1 are both treated as absent.
			if (this.CurrentVersion == 0 || this.CurrentVersion == 1)
			{
				TraceSeverity.TraceEvent(TraceEventType.Error, 0, this.productName + " 120 card firmware current version is missing: " + this.CurrentVersion);
				this._dspSoundCardVersionData.SetVersionData("", "", "Error: No current version", false);
				return;
			}

			string currentVersion_Str = this.CurrentVersion.ToString(CultureInfo.InvariantCulture);
			string requiredVersion_Str = this._requiredVersion.ToString(CultureInfo.InvariantCulture);

			// Any difference counts, including a card newer than required. For example, 7 against
			// 7 is up to date, while 8 against 7 flags an update.
			if (this.CurrentVersion == this._requiredVersion)
			{
				this._dspSoundCardVersionData.SetVersionData(currentVersion_Str, requiredVersion_Str, "Up to date", false);
			}
			else
			{
				this._dspSoundCardVersionData.SetVersionData(currentVersion_Str, requiredVersion_Str, "Update required (refer to install notes)", true);
			}
		}
		
		internal override void SaveView()
		{
			// Clear strings if no connection
			this._dspSoundCardVersionData.SetVersionData("", "", "Error: Connection lost", false);
		}
		#endregion

		#region Private/Internal Methods

		/// <summary>
		/// Uses the same layout as the 051 reader: the first line is skipped and the second is
		/// parsed as an unsigned decimal. Inaccessible, short or unparsable files leave 0.
		/// </summary>
		private void FindRequiredVersion()
		{
			this._requiredVersion = 0;

			if (ProcessUtil.AccessUpdateFiles)	// This is false if automation is running in Visual Studio.
			{
				string versionPath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirRequired, FirmwareVerRequired);
				
				try
				{
					using (StreamReader sr = new StreamReader(versionPath))
					{
						sr.ReadLine(); // MADIMax_5CGXFC9E7F31C8N_D120.pof signature
						string reqVer = sr.ReadLine(); // fpga revision
						if (reqVer != null)
						{
							this._requiredVersion = uint.Parse(reqVer);
						}
					}
				}
				catch (System.Exception ex)
				{
					TraceSeverity.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionPath, ex.Message);
				}
			}
		}
		#endregion

		#region Nested classes

		private sealed class RegistryFactory : AssignerFunction
		{
			private readonly PathStack _parentPathStack;

			public RegistryFactory(string uniqueName, PathStack parentPathStack)
				: base(
					uniqueName + "Dsp120CardVersionData",
					AssignerRegularity.AssignerRegularity_Unique,
					0,
					0,
					DisplayAs.DisplayAs_SelectCardVersion,
					null,
					InputValidity.InputValidity_Hide,
					OutputValidity.OutputValidity_Display,
					DisplayUnits.DisplayUnits_Na,
					LedColourType.LedColourType_Undefined,
					true)
			{
				this._parentPathStack = parentPathStack;
			}

			/// <summary>
			/// Always sends a single entry named after the product, so error messages with empty
			/// versions are still shown.
			/// </summary>
			public void SetVersionData(string currentVersion, string upgradeVersion, string message, bool boolField)
			{
				VersionData versionData = new VersionData(this._parentPathStack.productName + " 120 Card", currentVersion, upgradeVersion, message, boolField);
				this.SendToDisplays(new VersionListValueEventArgs(new[]{versionData}));
			}

			protected override void Input(ValueEventArgs e)
			{
				// No action as all comms is via explicit function calls to the object.
			}
		}
		#endregion
	}
}
