/*
 * Reads a required firmware version from a text file beside the executable, compares it with the
 * version each of six cards reports, and shows one status row per card; a separate function copies
 * the firmware binary to a removable drive. The constructor reads the required version once and
 * builds six per-card MethodFactory instances. It hands DeployCommand to the connection for
 * message code 63. Each such message is expected to hold six uint values in card order. The single
 * DeploymentManager is static and is shared by every TreeNodeService.
 */
using System;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
    /// <summary>
    /// Class to handle sending D124 Card firmware version data
    /// </summary>
    internal class TreeNodeService
    {
        #region Static data

        private const string FirmwarePath = "Firmware124";
        private const string FirmwareVersionFileName = "Firmware124_version.txt";
        private const string FirmwareBinaryName = "Firmware124.pof";
        /// <summary>
        /// Sets both the size of _versionAssigners and the number of uint values DeployCommand
        /// reads from each message.
        /// </summary>
        private const int NumberOfD124Cards = 6;
        private const int D124VersionListMessageCode = 63;

        private static readonly SeverityTraceSource _source = new SeverityTraceSource("D124CardFirmwareUpdater", System.Diagnostics.SourceLevels.Information);
        #endregion Static data
        private readonly uint _requiredVersion;
        private readonly string _friendlyName;
        private readonly MethodFactory[] _versionAssigners = new MethodFactory[NumberOfD124Cards];
        /// <summary>
        /// Static, so only the first constructor to run creates it; later instances reuse the same
        /// export function.
        /// </summary>
        private static DeploymentManager _exportFunction;
        
        public TreeNodeService(Connection d124CardConnections )
        {
            // Read once per instance; a missing, unreadable or unparsable file gives 0, which
            // DeployCommand reports as a missing update file for every card.
            _requiredVersion = ReadRequiredVersion();
            _friendlyName = d124CardConnections.DisplayName;
            foreach (int index in Enumerable.Range(0, NumberOfD124Cards))
            {
                // The rank prefix keeps the function names of differently ranked connections
                // apart, and the index tells the six cards apart.
                _versionAssigners[index] = new MethodFactory(d124CardConnections.DspRedundancyRank.ToString(), index, this);
            }
            if(_exportFunction == null)
			    _exportFunction = new DeploymentManager();
		    
		    d124CardConnections.ReplaceVector(D124VersionListMessageCode, DeployCommand);
        }

        /// <summary>
        /// Reads one uint per card even when _requiredVersion is 0, so each card always takes its
        /// own position in the message. For example, with a required version of 42, a reported 41
        /// gives "Update required" with the flag set, and a reported 42 gives "Up to date". A
        /// reported 0 sends an empty version list for that card instead of a row.
        /// </summary>
        private void DeployCommand(ConnectionConverter message)
        {
            foreach (int i in Enumerable.Range(0, NumberOfD124Cards))
            {
                uint version = message.SaveStub();
                if (_requiredVersion == 0)
                {
                    _versionAssigners[i].ShowTeltanex(version.ToString(), string.Empty, "Error: Missing update file", false);
                }
                else if (version == 0)
                {
                    _versionAssigners[i].RegisterDeployment();
                }
                else
                {
                    bool updateRequired = version != _requiredVersion;
                    string status = updateRequired ? "Update required (refer to install notes)" : "Up to date";
                    _versionAssigners[i].ShowTeltanex(version.ToString(), _requiredVersion.ToString(), status, updateRequired);
                }
            }
        }

        private static uint ReadRequiredVersion()
        {
            uint retVal = 0;
            // When update files are not accessible, no file is opened and 0 is returned.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string fileName = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwarePath, FirmwareVersionFileName);
                try
                {
                    using (StreamReader readStream = new StreamReader(fileName))
                    {
                        // The first line is skipped because the version number is on the second
                        // line; a file with only one line leaves retVal at 0.
                        readStream.ReadLine();
                        string versionString = readStream.ReadLine();
                        if (versionString != null)
                        {
                            // Throws on text that is not a non-negative whole number within uint
                            // range; the catch below logs this and keeps 0.
                            retVal = uint.Parse(versionString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);
                    retVal = 0;
                }
            }
            return retVal;
        }

        /// <summary>
        /// This class represents a firmware version assigner function
        /// </summary>
        private class MethodFactory : AssignerFunction
        {
            private readonly TreeNodeService _owner;

            public MethodFactory(string prefix, int index, TreeNodeService owner)
                : base(prefix + "DspD124CardVersionData"
                    , AssignerRegularity.Exam
                    , AssignerRegularityHelper.Min(AssignerRegularity.Exam)
                    , index
                    , DisplayAs.UnsignedHwRev
                    , null
                    , InputValidity.NoChangeScriptingUi
                    , OutputValidity.Silent
                    , DisplayUnits.NoUnits
                    , LedColourType.NoColour
                    , true)
            {
                _owner = owner;
            }

            public void RegisterDeployment()
            {
                SendToDisplays(new VersionListValueEventArgs());
            }

            public void ShowTeltanex(string version, string latestVersion, string status, bool updateRequired)
            {
                // The row label uses Index + 1 as the card number, so an Index of 2 on a
                // connection named "Main" gives "Main D124 Card 3".
                VersionListValueEventArgs message = new VersionListValueEventArgs(new[]
                {
                    new VersionData(string.Format("{0} {1} {2}", _owner._friendlyName, "D124 Card", Index + 1), version, latestVersion, 
                        status, updateRequired, "Update")
                });
                SendToDisplays(message);
            }

            /// <summary>
            /// Version rows are output only, so any input is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // no inputs supported
            }
        }

		/// <summary>
		/// Export files assigner - used by script to copy D124 firmware files to a USB storage device
		/// which has been plugged in
		/// </summary>
		private class DeploymentManager : AssignerFunction
		{
			#region Private Data

			private const string ProductName = "Firmware\\D124";
			#endregion Private Data

			public DeploymentManager()
				: base("D124CardFirmwareUpdate"
					, AssignerRegularity.Exam
					, AssignerRegularityHelper.Min(AssignerRegularity.Exam)
					, 0
					, DisplayAs.DynamicPromptString
					, null
					, InputValidity.Mandatory
					, OutputValidity.Silent
					, DisplayUnits.NoUnits
					, LedColourType.NoColour
					, true)
			{
				// nothing else
			}
			/// <summary>
			/// Shows a progress popup, then copies the binary to the first removable drive. Success
			/// ends at 100 percent. Any exception during the directory or copy steps hides the
			/// popup with a failure message and logs the exception.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				_source.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested D124 card firmware export.");
			    ReplaceDomain(true, "Beginning D124 firmware export", 0);
    			
				// look for first removable storage (eg: USB mass storage) device
				DriveInfo removableDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
				// With no removable drive, the popup is closed with a message and nothing is
				// written.
				if (removableDrive == null)
				{
				    ReplaceDomain(false, "Could not find a removable drive to export to", 0);
		            return;
				}
			    
				try
				{
					// make export directory if not exists
					string exportPath = Path.Combine(removableDrive.Name, SystemFilePaths.ProductExportRootDirName, ProductName);
					if (!Directory.Exists(exportPath))
					{
						Directory.CreateDirectory(exportPath);
					}

					// copy firmware to destination directory
					string srcPath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwarePath, FirmwareBinaryName);
				    string destPath = Path.Combine(exportPath, FirmwareBinaryName);
					// File.Copy without an overwrite flag throws if the target exists, so an
					// earlier export is deleted first.
					if (File.Exists(destPath))
					{
						File.Delete(destPath);
					}
                    // A missing source binary throws here and is reported through the catch below.
                    File.Copy(srcPath, destPath);

                    ReplaceDomain(false, "Firmware export finished", 100);
				}
				catch(Exception ex)
				{
				    ReplaceDomain(false, "Firmware export failed", 0);
					_source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
				}
			}

            /// <summary>
            /// Only the opening call passes true to keep the popup shown; each final outcome passes
            /// false together with its closing message.
            /// </summary>
            private void ReplaceDomain(bool show, string message, int percent)
            {
		        SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
            }
		}
    }
}
