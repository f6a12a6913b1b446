using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Class to deal with the upload of new DSP Software to the DSP.
    /// </summary>
    internal class MenuEventArgs
    {

        /// <summary>
        /// Struct to record info about software image files.
        /// </summary>
        private struct DriveScope
        {
            private string fullPath;

            /// <summary>
            /// Gets and sets the full path to where the firmware file is located
            /// </summary>
            public string FullPath
            {
                get { return fullPath; }
                set { fullPath = value; }
            }

            private string version;

            /// <summary>
            /// Gets and sets the firmware version string
            /// </summary>
            public string Version
            {
                get { return version; }
                set { version = value; }
            }
        }

        /// <summary>
        /// Record of info about DSP software images.
        /// </summary>
        internal sealed class ImageInfo : AssignerFunction
        {
            private readonly PRIRORA.AudioEngineLib.Connection connection;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="dspConfigInfo"></param>
            public ImageInfo(PRIRORA.AudioEngineLib.Connection dspConfigInfo) : base(dspConfigInfo.DspRedundancyRank + "DspSoftwareVersionData", AssignerRegularity.Block, 0, 0, DisplayAs.VersionBlock, null, InputValidity.VoidInput,
                OutputValidity.NonVoidOutput, DisplayUnits.NoUnits, 0, true)
            {
                // Keeps the connection so each displayed row can be labelled with its display
                // name.
                connection = dspConfigInfo;
            }

            /// <summary>
            /// Changes the info displayed.
            /// </summary>
            /// <param name="dspPath"></param>
            /// <param name="firmwareVersion"></param>
            /// <param name="status"></param>
            /// <param name="updatePending"></param>
            public void UnregisterServer(string dspPath, string firmwareVersion, string status, bool updatePending)
            {
                // Always sends a single row, so every call replaces the whole displayed block
                // rather than adding to it.
                VersionListValueEventArgs eventArgs = new VersionListValueEventArgs(new VersionData[]
                {
                    new VersionData($"{connection.DisplayName} Software", dspPath, firmwareVersion, status, false,
                        "Update", 0, 0, 0)
                });

                SendToDisplays(eventArgs);
            }


            protected override void Input(ValueEventArgs e)
            {
            }
        }

        readonly MenuEventArgs.ImageInfo imageInfo;

        private const string AppFileName = "app.rtb";
        private const string MonitorFileName = "mon.rtb";

        // Look for <versionText><version_number>
        private const string VersionText = "This is the software version ";

        private readonly string monitorFilePath;

        private string currentVersion = "";


        private readonly Dictionary<DspHardwareVariant, DriveScope> appFiles = new Dictionary<DspHardwareVariant, DriveScope>();

        private readonly PRIRORA.AudioEngineLib.Connection connection;

		/// <summary>
		/// firmware version info constructor
		/// </summary>
		/// <param name="displayNode"></param>
		/// <param name="parentNode"></param>
		/// <param name="child"></param>
        public MenuEventArgs(PRIRORA.AudioEngineLib.Connection displayNode, string parentNode, Dictionary<DspHardwareVariant, string> child)
        {
            connection = displayNode;
            // The monitor image path is resolved against the executable's directory, so a relative
            // path in the argument is relative to the install, not to the working directory.
            monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, parentNode);

            // Each hardware variant's image is read once, here, to learn its required version, so
            // replacing an image file on disk has no effect until a new instance is built. A
            // duplicate key in the input throws from Dictionary.Add.
            foreach (KeyValuePair<DspHardwareVariant, string> keyValuePair in child)
            {
                string objectDir = Path.Combine(ProcessUtil.ExecutableDirectory, keyValuePair.Value);
                appFiles.Add(keyValuePair.Key,
                    new DriveScope {FullPath = objectDir, Version = GetAppVersion(objectDir)});
            }

            imageInfo = new ImageInfo(connection);
            // Shows a not-connected status straight away, so the display has a row before any
            // version has been reported.
            imageInfo.UnregisterServer("", "", "Error: Not connected", false);
        }


        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);

        /// <summary>
        /// notes that the connection has been lost
        /// </summary>
        public void DeployMenu()
        {
            // Clearing the version makes QuoteProject return false after a lost connection, unless
            // the required version is also empty.
            currentVersion = "";
            imageInfo.UnregisterServer("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Accessor that returns the current DSP chip firmware version
        /// </summary>
        /// <returns></returns>
        public string PublishPartition()
        {
            return currentVersion;
        }


        /// <summary>
        /// Set the info displayed for DSP software - determines if firmware update is needed
        /// </summary>
        /// <param name="dspVersion"></param>
        /// <param name="hardwareVariant"></param>
        public void RemoveTeltanex(string dspVersion, DspHardwareVariant hardwareVariant)
        {
            currentVersion = dspVersion;
            string requiredVersion = UncheckQueue(hardwareVariant);
            // The order matters: a missing current version is reported before a missing update
            // file, and only when both are present does the equality test decide between up to
            // date and pending.
            if (currentVersion.Equals(""))
                imageInfo.UnregisterServer(currentVersion, requiredVersion, "Error: No current version", false);
            else if (requiredVersion.Equals(""))
                imageInfo.UnregisterServer(currentVersion, requiredVersion, "Error: Missing update file", false);
            else if (currentVersion.Equals(requiredVersion))
                imageInfo.UnregisterServer(currentVersion, requiredVersion, "Up to date", false);
            else
                imageInfo.UnregisterServer(currentVersion, requiredVersion, "Automatic update pending", true);
        }


        /// <summary>
        /// Accessor that returns the required DSP software version
        /// </summary>
        public string UncheckQueue(DspHardwareVariant hardwareVariant)
        {
            // An unknown variant gives an empty string, which RemoveTeltanex shows as a missing
            // update file and which QuoteProject treats as a match only when the current version
            // is also empty.
            if (appFiles.ContainsKey(hardwareVariant))
            {
                return appFiles[hardwareVariant].Version;
            }

            trace.TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}",
                hardwareVariant);
            return string.Empty;
        }

        /// <summary>
        /// Check if the DSP software version has been updated
        /// </summary>
        public bool QuoteProject(DspHardwareVariant dspHardwareType)
        {
            string requiredVersion = UncheckQueue(dspHardwareType);
            return currentVersion.Equals(requiredVersion);
        }

        /// <summary>
        /// Reads the software version embedded in the image file
        /// </summary>
        private static string GetAppVersion(string dspFilePath)
        {
            // When neither flag is set the file is never read and every variant's required version
            // stays empty.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles || PRIRORA.TempestUtils.ProcessUtil.ConnectToDsp)
            {
                byte[] source = ReadFile(dspFilePath);

                // find the version text in the image
                int pos = IndexOf(source, GetBytes(VersionText));

                // A match at offset 0 is also treated as not found, because the test is <= 0 and
                // not < 0.
                if (pos <= 0) //if the version info was not found 
                {
                    return "";
                }
                {
                    // Reads a fixed 16 bytes after the marker and keeps the text up to the first
                    // space. If fewer than 16 bytes follow the marker, GetString throws, and the
                    // constructor does not catch it.
                    string appVersion =
                        System.Text.Encoding.ASCII.GetString(source, pos + VersionText.Length, 16);
                    int firstSpacePosition = appVersion.IndexOf(' ');

                    // A version that fills all 16 bytes with no space, or that starts with a
                    // space, gives an empty version.
                    if (firstSpacePosition <= 0) //if there was no space after the version no was found
                    {
                        return "";
                    }
                    appVersion = appVersion.Substring(0, firstSpacePosition);

                    return appVersion;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the bytes representation of a string
        /// </summary>
        /// <param name="text"></param>
        private static byte[] GetBytes(string text)
        {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Check if the source or destination parameters are null or empty or if the source is shorter than
        /// the destination
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        private static bool IsInvalidSearch(byte[] source, byte[] destination)
        {
            // An empty or longer pattern counts as no match, so IndexOf returns -1 rather than 0
            // for an empty pattern.
            return source == null || destination == null || source.Length == 0 || destination.Length == 0 ||
                   destination.Length > source.Length;
        }

        /// <summary>
        /// Check if the source starting at the start position contains the destination
        /// </summary>
        /// <param name="source"></param>
        /// <param name="start"></param>
        /// <param name="destination"></param>
        private static bool MatchesAt(byte[] source, int start, byte[] destination)
        {
            // This bounds check lets IndexOf try every start offset without reading past the end
            // of the array.
            if (destination.Length > source.Length - start) return false;
            for (int i = 0; i < destination.Length; i++)
            {
                if (source[start + i] != destination[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Find the index at which the destination appears in the source. Looks for the first instance only.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        private static int IndexOf(byte[] source, byte[] destination)
        {
            if (IsInvalidSearch(source, destination))
            {
                return -1;
            }

            for (int pointer = 0; pointer < source.Length; pointer++)
            {
                if (MatchesAt(source, pointer, destination))
                {
                    return pointer;
                }
            }

            return -1;
        }


        /// <summary>
        /// Send DSP code files needed
        /// </summary>
        public void QuoteGroup(DspHardwareVariant dspHardwareVariant)
        {
            // Only the application image is sent here; the monitor image is handled separately by
            // SortDevice.
            if (appFiles.ContainsKey(dspHardwareVariant))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Updating dsp code: current version=" + currentVersion + ", required version=" +
                    appFiles[dspHardwareVariant].Version);

                SendFiles(appFiles[dspHardwareVariant].FullPath, AppFileName);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Unknown DSP app file info for hardware variant {0}.", dspHardwareVariant);
            }
        }

        /// <summary>
        /// Send DSP code files needed
        /// </summary>
        public void SortDevice()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            SendFiles(monitorFilePath, MonitorFileName);
        }


        /// <summary>
        /// The order is delete, then write, then make bootable. Writes are sent in chunks under one
        /// name, so deleting first stops new chunks being added to an old file, and the boot flag
        /// is only set once every chunk has been queued.
        /// </summary>
        private void SendFiles(string sourceFilePath, string destinationFileName)
        {
            if (ReadFile(sourceFilePath) == null)
                return;
            DeleteFile(destinationFileName);
            SendFile(sourceFilePath, destinationFileName);
            MakeBoot(destinationFileName);
        }

        /// <summary>
        /// Reads the entire file, returning null if it cannot be read.
        /// </summary>
        /// <param name="dspFilePath"></param>
        private static byte[] ReadFile(string dspFilePath)
        {
            try
            {
                return File.ReadAllBytes(dspFilePath);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'",
                    dspFilePath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// send a dsp form file to the dsp
        /// </summary>
        private void SendFile(string sourceFilePath, string destinationFileName)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "SendFile dsp srcFilePath=" + sourceFilePath + ", destFileName=" + destinationFileName);

            byte[] bytebuffer = ReadFile(sourceFilePath);
            const int DSP_MESSAGE_MAX_PAYLOAD_SIZE = 1048576;
            // If the file cannot be read, the length is 0 and no chunk is sent; SendFiles
            // checks this first and then sends no delete or make-boot message.
            int fileLength = bytebuffer?.Length ?? 0;
            int offset = 0;
            while (fileLength > 0)
            {
                // Command 20 carries one chunk. The 128 extra bytes leave room for the file name
                // and the length field on top of the largest payload.
                TxMessage fileMessage = TxMessage.Allocate(20, 128 + DSP_MESSAGE_MAX_PAYLOAD_SIZE);
                fileMessage.AddString(destinationFileName);
                int payloadLength;
                // The file is split into chunks of at most 1 MiB. For example, a 2,500,000-byte
                // file goes as 1048576, 1048576 and 402848 bytes, each chunk naming the same
                // destination file.
                if (fileLength < DSP_MESSAGE_MAX_PAYLOAD_SIZE)
                    payloadLength = fileLength;
                else
                    payloadLength = DSP_MESSAGE_MAX_PAYLOAD_SIZE;
                fileMessage.AddInt(payloadLength);
                fileMessage.AddBytes(bytebuffer, offset, payloadLength);
                offset += payloadLength;
                fileLength -= payloadLength;
                connection.SendMessage(fileMessage, true);
            }
        }

        /// <summary>
        /// Delete the specified file
        /// </summary>
        private void DeleteFile(string firmwareImageFilename)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "DeleteFile dsp fileName=" + firmwareImageFilename);
            // Command 22 deletes the file; MakeBoot uses command 21 and the chunks use 20.
            TxMessage fileMessage = TxMessage.Allocate(22, 128);
            fileMessage.AddString(firmwareImageFilename);
            connection.SendMessage(fileMessage, true);
        }

        /// <summary>
        /// make file with specified f/ware version boot
        /// </summary>
        private void MakeBoot(string firmwareImageFilename)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + firmwareImageFilename);
            TxMessage fileMessage = TxMessage.Allocate(21, 128);
            fileMessage.AddString(firmwareImageFilename);
            connection.SendMessage(fileMessage, true);
        }

    }
}
