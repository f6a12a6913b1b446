using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class IconSite
    {
        private static PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("SaveBoot", true);
        /// <summary>
        /// NotPresent and HwVar1 both use index 0, the HwVar1 boot file. Indices point into
        /// bootFilePaths and updateVersions.
        /// </summary>
        private static readonly Dictionary<DspHardwareVariant, int> variantIndex = new Dictionary<DspHardwareVariant, int>()
                                                                          {
                                                                              { DspHardwareVariant.NotPresent, 0 },
                                                                              { DspHardwareVariant.HwVar1,     0 },
                                                                              { DspHardwareVariant.HwVar2,     1 }
                                                                          };

        private readonly XmlFileFactory factory;
        private readonly TextFileSettings updateList;
        private const string AppFileName = "app.rtb";
        private string softVersion = "";
        private readonly string[] updateVersions = { "", "" };

        /// <summary>
        /// Diagnostics monitor updates
        /// </summary>
        private const string MonitorFilePath = @"DspBootCode\Monitor.rtb";
        private const string MonitorFileName = "mon.rtb";
        private const string VersionTag = "This is the software version ";

        private static readonly string[] bootFilePaths = { @"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb",
                                                      @"DspBootCode\HardwareVariant2\DspEngineBoot_HwVar2.rtb"
                                                    };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The space XML file factory.</param>
        public IconSite(XmlFileFactory factory)
        {
            this.factory = factory;

            // Versions are read once, at construction; changed files on disk are not seen later.
            ReadUpdateVersions();

        	updateList = new TextFileSettings();
            updateList.LoadGroup();
        }

        public void SaveStub()
        {
            softVersion = "";
            updateList.LoadGroup();
        }

        /// <summary>
        /// Gets the soft version.
        /// </summary>
        /// <returns></returns>
        public string ReplaceToolbar()
        {
            return softVersion;
        }

        /// <summary>
        /// Sorts the vector.
        /// </summary>
        /// <param name="version">The software version.</param>
        /// <param name="variant">The HardwareVariant</param>
        public void SortVector(string version, DspHardwareVariant variant )
        {
            softVersion = version;
            string updateVersion = ClearPlugin(variant);

            // Order matters: a missing current version is reported before a missing update file,
            // and only a non-empty pair is compared. Only the last case offers an update.
            if (softVersion.Equals(""))
            {
                updateList.ProcessIcon(softVersion, updateVersion, "Error: No current version", false);
            }
            else if (updateVersion.Equals(""))
            {
                updateList.ProcessIcon(softVersion, updateVersion, "Error: Missing update file", false);
            }
            else if (softVersion.Equals(updateVersion))
            {
                updateList.ProcessIcon(softVersion, updateVersion, "Up to date", false);
            }
            else
            {
                updateList.ProcessIcon(softVersion, updateVersion, "Press and hold button to start update", true);
            }
        }


        /// <summary>
        /// Gets the version of the dsp engine code from the provided hardware variant.
        /// </summary>
        /// <param name="variant">The DspHardwareVariant</param>
        /// <returns></returns>
        public string ClearPlugin(DspHardwareVariant variant)
        {
        	int selectedIndex;

            if ( variantIndex.TryGetValue( variant, out selectedIndex ) )
            {
                return updateVersions[ selectedIndex ];
            }
            trace.TraceEvent(TraceEventType.Error, 0, "Unknown hardware variant." );
            return "";
        }

        /// <summary>
        /// Determine if this device is in need of an update.
        /// </summary>
        /// <param name="variant"></param>
        /// <returns>in need of update = false, up-to-date = true</returns>
        public bool QuoteStub(DspHardwareVariant variant)
        {
            string dspVersion = ClearPlugin(variant);
            return softVersion.Equals(dspVersion);
        }

        /// <summary>
        /// Extracts the version information from the two update files.
        /// </summary>
        private void ReadUpdateVersions()
        {
            updateVersions[0] = ReadVersion( bootFilePaths[0] );
            updateVersions[1] = ReadVersion( bootFilePaths[1] );
        }

        /// <summary>
        /// Searches the 'raw' files and extracts the version tag and the soft version.
        /// </summary>
        /// <param name="relativePath">Path to the dsp code.</param>
        /// <returns></returns>
        private string ReadVersion( string relativePath )
        {
            // Load the raw file into memory and extract the version information
            byte [] rawBytes = ReadFile(GetFullPath(relativePath));
            int index = IndexOf(rawBytes, ToAsciiBytes(VersionTag));

            // A tag found at offset 0 is treated as not found, the same as -1.
            if (index <= 0)
            {
                return "";
            }

            // Takes 16 bytes after the tag. It throws if the file ends sooner.
            string version = Encoding.ASCII.GetString(rawBytes, index + VersionTag.Length, 16);

            // Trim off any trailing spaces (in a somewhat convoluted manner)
            int trimEnd = version.IndexOf(' ');

            // The version must be followed by a space within the 16 bytes. With no space, or a
            // space first, the version counts as empty.
            if (trimEnd > 0)
            {
                version = version.Substring(0, trimEnd);
            }
            else
            {
                return "";
            }
            return version;
        }

        private static byte[] ToAsciiBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static bool IsInvalidSearch(byte[] data, byte[] pattern)
        {
            // A null buffer from a failed read is handled here and gives -1.
            return data == null || pattern == null || data.Length == 0 || pattern.Length == 0 || pattern.Length > data.Length;
        }

        private static bool MatchesAt(byte[] data, int position, byte[] pattern)
        {
            if (pattern.Length > data.Length - position)
            {
                return false;
            }

            for (int i = 0; i < pattern.Length; i++)
            {
                if (data[(position + i)] != pattern[i])
                {
                    return false;
                }
            }
            return true;
        }


        private static int IndexOf(byte[] data, byte[] pattern)
        {
            if (IsInvalidSearch(data, pattern))
            {
                return -1;
            }

            for (int i = 0; i < data.Length; i++)
            {
                if (MatchesAt(data, i, pattern))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Updates the dsp engine code.
        /// </summary>
        /// <param name="variant">The hardware variant.</param>
        public void SaveDialog(DspHardwareVariant variant)
        {
        	int selectedIndex;

            if ( variantIndex.TryGetValue( variant, out selectedIndex ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + softVersion +
                                               ", required version=" + updateVersions[ selectedIndex ]);
                SendBootCode(GetFullPath(bootFilePaths[selectedIndex]), AppFileName);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unknown hardware variant." );
            }
        }

        /// <summary>
        /// Updates the dsp monitor code.
        /// </summary>
        public void GenerateSelection()
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            SendBootCode(GetFullPath(MonitorFilePath), MonitorFileName);
        }

        private static string GetFullPath(string relativePath)
        {
            // Paths resolve against the executable directory, not the working directory.
            return Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, relativePath);
        }
        
        /// <summary>
        /// Sends the new bootloader code to the DSP. That code is then responsible for updating the engine.
        /// </summary>
        private void SendBootCode(string srcFilePath, string destFileName)
        {
            // The old file is deleted before the upload because SendFile writes it in pieces; the
            // boot command is then issued for the file just written.
            if (ReadFile(srcFilePath) == null)
            {
                return;
            }
            DeleteFile(destFileName);
            SendFile(srcFilePath, destFileName);
            MakeBoot(destFileName);
        }

        /// <summary>
        /// Reads the whole content of the given file.
        /// </summary>
        /// <param name="filePath">The path of the file to read.</param>
        /// <returns></returns>
        private static byte[] ReadFile( string filePath )
        {
            byte [] buffer = null;
            try
            {
                // Read failures are logged and give null; callers treat null as zero bytes or as
                // no version.
                buffer = Utils.FunctionProviderAspectToken.DeployCommand(filePath);
            }
            catch ( Exception ex )
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", filePath, ex.Message);
            }
            return buffer;
        }

        /// <summary>
        /// Sends a raw file to the dsp.
        /// </summary>
        /// <param name="srcFilePath"></param>
        /// <param name="destFileName"></param>
        private void SendFile( string srcFilePath, string destFileName )
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" + destFileName);

            byte[] buffer = ReadFile(srcFilePath);
            int remainingBytes = buffer != null ? buffer.Length : 0;
            int bytesSent = 0;
            int bytesToSend = 0;

            // The max size for a packet is 1MB.
            const int maxFileSize = 1048576;

            // Splits the file into chunks of up to 1 MiB; each command names the destination file.
            // Example: 2.5 MiB gives 1 MiB, 1 MiB and 0.5 MiB. An empty or unreadable file sends
            // nothing.
            while( remainingBytes > 0)
            {
                // 1024 bytes of command capacity are added for the name and length fields beyond
                // the payload.
                PageProvider command = PageProvider.ReplaceDeployment(20, maxFileSize + 1024);
                
                command.FreeMenu( destFileName );

                if( remainingBytes < maxFileSize)
                {
                    bytesToSend = remainingBytes;
                }
                else
                {
                    bytesToSend = maxFileSize;
                }
                
                command.ExtractPackage(bytesToSend);
                command.DeployReference(buffer, bytesSent, bytesToSend);
                bytesSent       += bytesToSend;
                remainingBytes  -= bytesToSend;
                command.CloseEmulator();
                factory.QuoteDeployment(command, true);
            }
        }

        /// <summary>
        /// Delete memory resident raw file
        /// </summary>
        /// <param name="fileName"></param>
        private void DeleteFile( string fileName )
        {            
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);

            PageProvider command = PageProvider.ReplaceDeployment(22, 8192);
            
            command.FreeMenu( fileName );
            command.CloseEmulator();
            factory.QuoteDeployment(command, true);
        }
        

        /// <summary>
        /// Calls the engine
        /// </summary>
        private void MakeBoot( string fileName )
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);

            PageProvider command = PageProvider.ReplaceDeployment(21, 8192);
            
            command.FreeMenu( fileName );
            command.CloseEmulator();
            factory.QuoteDeployment(command, true);
        }
    	

		/// <summary>
		/// 	Indicates the active bootcode version and availability of new code
		/// </summary>
		internal sealed class TextFileSettings : AssignerFunction
		{
			private const string CONTROL_NAME                = "DspSoftwareUpdateList";
			private const int    DEFAULT_VERSION                    = 0;
			private const InputValidity DEFAULT_IN_VALID_STATE   = InputValidity.ENABLED_AND_ACCEPT;
			private const OutputValidity DEFAULT_OUT_VALID_STATE = OutputValidity.ONLY_SENT_ON_PORT_INTERROGATE;
			private const AssignerRegularity DEFAULT_DYNAMIC_STATE    = AssignerRegularity.COMMAND_TYPE_FIXED;
			private const DisplayAs DEFAULT_AS = DisplayAs.DECIBELS;
			private const DisplayUnits DEFAULT_UNITS = DisplayUnits.NORMALISED;
            private const LedColourType DEFAULT_LED_COLOUR = LedColourType.NO_CHANGE;
            private const bool DEFAULT_DEFER           = true;

			public TextFileSettings() : base(CONTROL_NAME,
										 	 DEFAULT_DYNAMIC_STATE,
										 	 0,
										 	 0,
										 	 DEFAULT_AS, // DisplayAs
										 	 null, // ValueEventArgs
										 	 DEFAULT_IN_VALID_STATE,
										 	 DEFAULT_OUT_VALID_STATE,
										 	 DEFAULT_UNITS,
										 	 DEFAULT_LED_COLOUR,
										 	 DEFAULT_DEFER )
			{
				// Constructor does nothing but construct this property
			}

			public void LoadGroup()
			{
				// Shows the no-version state until SortVector reports real versions.
				ProcessIcon("", "", "Error: No current version", false);
			}

			public void ProcessIcon(string currentVersion, string updateVersion, string status, bool updateAvailable )
			{
				// One list entry; the three trailing numeric fields all use DEFAULT_VERSION.
				SendToDisplays(new VersionListValueEventArgs(new VersionData[1] {
											new VersionData("OCP Software", 
															currentVersion, 
															updateVersion, 
															status, 
															updateAvailable, 
															DEFAULT_VERSION, 
															DEFAULT_VERSION,
                                                            DEFAULT_VERSION)}));
			}
			
			// Input received from an observed object's notify message.
			// Should be overridden in derived classes if applicable.
			protected override void Input(ValueEventArgs e)
			{
				// This control does not observe any components, therefore it must implicitly accept an empty value change ValueEventArgs
			}
		}
    }
}
