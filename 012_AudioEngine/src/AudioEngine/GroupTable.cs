/*
 * Compares the application software running on a DSP with the versions held in local update files,
 * one file per hardware variant, and shows the result to clients through the nested
 * BitmapSerializer. Required versions are read once, in the constructor, by finding an ASCII tag
 * in each file and taking the text after it up to the first space. CopyCondition records the
 * running version and refreshes the display, ReplacePage clears it on disconnect, and
 * IncreaseProject marks that a console restart is needed. EditSymbol and DeploySymbol send the app
 * or monitor file to the processor as a delete, send and make-boot sequence of messages over the
 * shared connection.
 */
namespace AudioEngine
{
    #region Initial using block

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    #endregion


    internal class GroupTable
    {
        private struct ControlConverter
        {
            public string FullPath { get; set; }

            public string Version { get; set; }
        }

        /// <summary>
        /// Name the application file is stored under on the processor, whatever the local source
        /// file is called.
        /// </summary>
        private const string AppFileName = "app.rtb";

        private const string MonitorFileName = "mon.rtb";

        /// <summary>
        /// Message IDs for the three file operations sent to the processor: send a chunk, make
        /// bootable and delete.
        /// </summary>
        private const int SendFileMessageId = 20;

        private const int MakeBootMessageId = 21;

        private const int DeleteFileMessageId = 22;

        private static readonly PRIRORA.Severity.SeverityTraceSource Severity = new PRIRORA.Severity.SeverityTraceSource("DspSoftwareUpdater", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Keyed by hardware variant. Each entry holds the absolute source path and the version
        /// read from that file when the object was built, so later changes to the file are not
        /// seen.
        /// </summary>
        private readonly Dictionary<DspHardwareVariant, ControlConverter> appRequiredVersions = new Dictionary<DspHardwareVariant, ControlConverter>();

        private readonly string monitorFilePath;

        private readonly Connection connection;

        private readonly BitmapSerializer assigner;

        // This AudioEngine.exe doesn't know what version of software is installed: could actually read from
        // file in case of stand-alone builds, but need connection to Dsp to get version here for both 80s and Solaris.
        private string currentAppVersion = "";

        /// <summary>
        /// Only the constructor sets this to false. Once IncreaseProject sets it, nothing in this
        /// class clears it, so matching versions are then reported as needing a restart.
        /// </summary>
        private bool consoleRestartRequired;

        public GroupTable(Connection connection, string monitorFileRelativePath, Dictionary<DspHardwareVariant, string> appFileRelativePaths)
        {
            this.connection = connection;

            // Relative paths are resolved against the executable's directory, not the working
            // directory.
            this.monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFileRelativePath);

            foreach (KeyValuePair<DspHardwareVariant, string> subDirectoryPair in appFileRelativePaths)
            {
                string fullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, subDirectoryPair.Value);
                // Keys come from a dictionary, so Add never meets a duplicate. An unreadable or
                // untagged file stores an empty version, which is later shown as a missing update
                // file.
                this.appRequiredVersions.Add(subDirectoryPair.Key, new ControlConverter { FullPath = fullFilePath, Version = this.ReadAppRequiredVersion(fullFilePath) });
            }

            // The display is created after the versions are read and starts in the not-connected
            // state until CopyCondition supplies a running version.
            this.assigner = new BitmapSerializer(this.connection);
            this.assigner.ShowTeltanex("", "", "Error: Not connected", false);
            this.ConsoleRestartRequired = false;
        }

        public bool ConsoleRestartRequired
        {
            get
            {
                return this.consoleRestartRequired;
            }

            private set
            {
                this.consoleRestartRequired = value;
            }
        }

        /// <summary>
        /// With the current version empty, InsertEmulator reports no current version and UpdateStub
        /// returns empty until the next CopyCondition.
        /// </summary>
        public void ReplacePage()
        {
            // Don't have version info anymore.
            this.currentAppVersion = "";
            this.assigner.ShowTeltanex("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Returns an empty string while no running version is known.
        /// </summary>
        public string UpdateStub()
        {
            return this.currentAppVersion;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. The second argument is the version
        /// the running one is compared with: callers pass the required version there. Example:
        /// running "2.1" and required "2.2" fall through every check and end at "Automatic update
        /// pending". Running "2.2" and required "2.2" give "Up to date", or "Console restart
        /// required" once the restart flag is set.
        /// </summary>
        private void InsertEmulator(string requiredAppVersion, string currentAppVersion)
        {
            if (this.currentAppVersion.Equals(""))
            {
                this.assigner.ShowTeltanex(this.currentAppVersion, currentAppVersion, "Error: No current version", false);
                return;
            }

            if (currentAppVersion.Equals(""))
            {
                this.assigner.ShowTeltanex(this.currentAppVersion, currentAppVersion, "Error: Missing update file", false);
                return;
            }

            if (this.currentAppVersion.Equals(currentAppVersion) && this.ConsoleRestartRequired)
            {
                this.assigner.ShowTeltanex(this.currentAppVersion, currentAppVersion, "Console restart required", false);
                return;
            }

            if (this.currentAppVersion.Equals(currentAppVersion) && !this.ConsoleRestartRequired)
            {
                this.assigner.ShowTeltanex(this.currentAppVersion, currentAppVersion, "Up to date", false);
                return;
            }

            this.assigner.ShowTeltanex(this.currentAppVersion, currentAppVersion, "Automatic update pending", true);
        }

        /// <summary>
        /// The running version is stored before the refresh because InsertEmulator reads the field,
        /// not its first argument.
        /// </summary>
        public void CopyCondition(string appVersion, DspHardwareVariant dspHardwareVariant)
        {
            this.currentAppVersion = appVersion;

            string appRequiredVersion = this.ListMemory(dspHardwareVariant);  // Look up required version based on App Hardware Variant Type.

            this.InsertEmulator(appVersion, appRequiredVersion);
        }

        /// <summary>
        /// The flag is set before the refresh so that, when versions already match, the display
        /// shows a restart rather than up to date.
        /// </summary>
        public void IncreaseProject(DspHardwareVariant appHardwareVariantType)
        {
            this.ConsoleRestartRequired = true;
            this.InsertEmulator(this.currentAppVersion, this.ListMemory(appHardwareVariantType));
        }

        /// <summary>
        /// An unknown variant logs an error and returns empty, which the display shows as a missing
        /// update file.
        /// </summary>
        public string ListMemory(DspHardwareVariant dspHardwareVariant)
        {
            if (this.appRequiredVersions.ContainsKey(dspHardwareVariant))
            {
                return this.appRequiredVersions[dspHardwareVariant].Version;
            }

            GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", dspHardwareVariant);
            return string.Empty;
        }

        /// <summary>
        /// Ordinal string equality. If both the running and required versions are empty, for
        /// example after ReplacePage with an unknown variant, this returns true.
        /// </summary>
        public bool ExitPackage(DspHardwareVariant dspHardwareVariant)
        {
            string appRequiredVersion = this.ListMemory(dspHardwareVariant);  // Look up required version based on App Hardware Variant Type.

            return this.currentAppVersion.Equals(appRequiredVersion);
        }

        private string ReadAppRequiredVersion(string appRequiredVersionFile)
        {
            // When neither flag is set, no file is read and the required version stays empty.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles || PRIRORA.TempestUtils.ProcessUtil.ConnectToDsp)
            {
                byte[] fileData = GroupTable.ReadFile(appRequiredVersionFile);
                int versionTagLocation = GroupTable.FindTagLocation(fileData, GroupTable.StringToByteArray(@"This is the software version "));
                // A tag found at offset 0 is accepted; only a missing tag (-1) is rejected.
                if (versionTagLocation < 0)
                {
                    return "";
                }

                // Up to 16 bytes after the tag are read; fewer when the file ends sooner.
                string tagStr = System.Text.Encoding.ASCII.GetString(
                    fileData,
                    versionTagLocation + @"This is the software version ".Length,
                    System.Math.Min(16, fileData.Length - (versionTagLocation + @"This is the software version ".Length)));
                // An index of 0 means the text starts with a space and -1 means none was found
                // within the 16 bytes. Both give an empty version. Example: "3.04.1 build" after
                // the tag yields "3.04.1".
                int lastChar = tagStr.IndexOf(' ');
                if (lastChar <= 0)
                {
                    return ""; // Space missing.
                }
                tagStr = tagStr.Substring(0, lastChar);
                return tagStr;
            }

            return "";
        }

        private static byte[] StringToByteArray(string text)
        {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Any of these conditions makes a match impossible, so FindTagLocation can return -1
        /// without scanning.
        /// </summary>
        private static bool NullEmptyOrTooLarge(byte[] bytes, byte[] tag)
        {
            return bytes == null
                   || tag == null
                   || bytes.Length == 0
                   || tag.Length == 0
                   || tag.Length > bytes.Length;
        }

        private static bool HasTag(byte[] bytes, int startIndex, byte[] tag)
        {
            // Stops the comparison loop from reading past the end of the buffer when the tag would
            // overrun it near the end of the data.
            if (tag.Length > (bytes.Length - startIndex))
            {
                return false;
            }

            for (int i = 0; i < tag.Length; i++)
            {
                if (bytes[startIndex + i] != tag[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear scan that returns the first offset where the whole tag matches, or -1 if there is
        /// none.
        /// </summary>
        private static int FindTagLocation(byte[] bytes, byte[] tag)
        {
            if (GroupTable.NullEmptyOrTooLarge(bytes, tag))
            {
                return -1;
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                if (GroupTable.HasTag(bytes, i, tag))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only the app file for a known variant is sent, stored on the processor as app.rtb. An
        /// unknown variant is logged and nothing is sent.
        /// </summary>
        public void EditSymbol(DspHardwareVariant dspHardwareVariant)
        {
            if (this.appRequiredVersions.ContainsKey(dspHardwareVariant))
            {
                GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Updating dsp code: current version="+this.currentAppVersion+", required version="+this.appRequiredVersions[dspHardwareVariant].Version);
                this.DetachAction(this.appRequiredVersions[dspHardwareVariant].FullPath, AppFileName);
            }
            else
            {
                GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", dspHardwareVariant);
            }
        }

        /// <summary>
        /// The monitor file is the same for every variant and is stored as mon.rtb.
        /// </summary>
        public void DeploySymbol()
        {
            GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Updating dsp monitor.");
            this.DetachAction(this.monitorFilePath, MonitorFileName);
        }

        /// <summary>
        /// Order matters: delete the old file on the processor, send the new one, then make it
        /// bootable. If the source file cannot be read or is empty, nothing is sent.
        /// </summary>
        private void DetachAction(string srcFilePath, string destFileName)
        {
            // This read only guards the sequence. CheckEmulator reads the file again to get the
            // bytes it sends.
            byte[] srcBytes = GroupTable.ReadFile(srcFilePath);
            if (srcBytes == null || srcBytes.Length == 0)
            {
                GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Source file '{0}' is missing or empty; '{1}' left unchanged.", srcFilePath, destFileName);
                return;
            }

            this.ToggleDirectory(destFileName);
            this.CheckEmulator(srcFilePath, destFileName);
            this.AddTemplate(destFileName);
        }

        /// <summary>
        /// Any exception while reading, such as a missing file or denied access, is logged and
        /// turned into null, which every caller treats as no data.
        /// </summary>
        private static byte[] ReadFile(string appRequiredVersionFile)
        {
            try
            {
                return File.ReadAllBytes(appRequiredVersionFile);
            }
            catch (Exception ex)
            {
                GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", appRequiredVersionFile, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Each chunk is sent as its own message carrying the destination name, the chunk length
        /// and the bytes, in file order.
        /// </summary>
        private void CheckEmulator(string srcFilePath, string destFileName)
        {
            // Largest payload per message: 1 MiB.
            const int maxLength = 1048576;

            GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" + destFileName);

            // Read source file.
            byte[] bytes = GroupTable.ReadFile(srcFilePath);

            // Split file contents into chunks across several messages if required.
            int bytesLeft = (bytes != null) ? bytes.Length : 0;
            int offset = 0;
            while (bytesLeft > 0)
            {
                // The extra 1024 bytes of capacity leave room for the file name and length ahead
                // of the payload.
                TxMessage txMessage = TxMessage.Allocate(SendFileMessageId, maxLength + 1024);
                txMessage.AddString(destFileName);
                int length;
                // Example: a 2,621,440-byte file is sent as chunks of 1,048,576, 1,048,576 and
                // 524,288 bytes. A file of exactly 1 MiB takes the else branch and still goes in a
                // single message.
                if (bytesLeft < maxLength)
                {
                    length = bytesLeft;
                }
                else
                {
                    length = maxLength;
                }

                txMessage.AddInt(length);
                txMessage.AddBytes(bytes, offset, length);

                offset += length;
                bytesLeft -= length;

                this.connection.SendMessage(txMessage, true);
            }
        }

        private void ToggleDirectory(string fileName)
        {
            GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
            // A 128-byte capacity is enough for short names such as app.rtb and mon.rtb.
            TxMessage message = TxMessage.Allocate(DeleteFileMessageId, 128);
            message.AddString(fileName);
            this.connection.SendMessage(message, true);
        }

        private void AddTemplate(string fileName)
        {
            GroupTable.Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
            TxMessage message = TxMessage.Allocate(MakeBootMessageId, 128);
            message.AddString(fileName);
            this.connection.SendMessage(message, true);
        }

        /// <summary>
        /// A function to show the DSP software version information in the client.
        /// </summary>
        internal sealed class BitmapSerializer : AssignerFunction
        {
            /// <summary>
            /// Connection to the DSP whose versions are shown.
            /// </summary>
            private readonly Connection connection;

            /// <summary>
            /// The function name is prefixed with the connection's redundancy rank, so each DSP
            /// connection registers its own version display.
            /// </summary>
            public BitmapSerializer(Connection connection)
                : base(
                    connection.DspRedundancyRank.ToString() + "DspSoftwareVersionData",
                    AssignerRegularity.DspSoftwareUpdater,
                    0,
                    0,
                    DisplayAs.LabelVersionList,
                    null,
                    InputValidity.NotWritable,
                    OutputValidity.ValidIfNoSlavesSync,
                    DisplayUnits.NotADisplay,
                    LedColourType.OnOff,
                    true)
            {
                this.connection = connection;
            }

            /// <summary>
            /// Send version information to the client.
            /// </summary>
            /// <param name="currentVersion">Version currently installed.</param>
            /// <param name="requiredVersion">Version in update.</param>
            /// <param name="message">Update status message.</param>
            /// <param name="displayUpdateButton">Requested update button state.</param>
            public void ShowTeltanex(string currentVersion, string requiredVersion, string message, bool displayUpdateButton)
            {
                // A single row is always sent, labelled with the connection's display name
                // followed by " Software".
                VersionListValueEventArgs versionListValueEventArgs =
                    new VersionListValueEventArgs(
                        new[]
                            {
                                new VersionData(
                                    this.connection.DisplayName + " Software",
                                    currentVersion,
                                    requiredVersion,
                                    message,
                                    false,
                                    "Update",
                                    0,
                                    0,
                                    0,
                                    null)
                            });
                this.SendToDisplays(versionListValueEventArgs);
            }

            /// <summary>
            /// No input is accepted from the client.
            /// </summary>
            /// <param name="e">Value data not used.</param>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
