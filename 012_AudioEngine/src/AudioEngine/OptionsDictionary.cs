/*
 * Manages the software on a DSP card reached through one Connection. At construction it finds the
 * required version of each hardware variant by searching that variant's application binary for an
 * ASCII marker, and it keeps the version string the card last reported. Status is published
 * through the nested TreeNode, with the checks ordered so that a missing reported version or a
 * missing file wins over a match. Updates send a file as a delete message, one or more chunk
 * messages and a make-boot message, in that order. Once SelectQueue sets the restart flag, a
 * matching version shows as needing a console restart instead of up to date.
 */
using System;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace AudioEngine
{
    /// <summary>
    /// A container for the hardware variants of the software update required on an internal DSP card.
    /// </summary>
    class OptionsDictionary
    {
        /// <summary>
        /// File names the binaries are written under on the card, whatever the source file is
        /// called.
        /// </summary>
        private const string AppDownloadName = "app.rtb";
        private const string MonitorDownloadName = "mon.rtb";

        /// <summary>
        /// Structure to hold the information needed to locate and upload software for an instance of our class.
        /// </summary>
        private struct ApplicationData
        {
            /// <summary>
            /// The full path of the binary file to upload.
            /// </summary>
            public string FullPath { get; set; }

            /// <summary>
            /// The version number of the binary to upload.
            /// </summary>
            public string Version { get; set; }
        } // ApplicationData
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);
        /// <summary>
        /// Versions are read once at construction, so a binary replaced on disk later keeps its old
        /// required version until a new instance is made; its path is still reread at send time.
        /// </summary>
        private readonly Dictionary<DspHardwareVariant, ApplicationData> applicationFiles = new Dictionary<DspHardwareVariant, ApplicationData>();
        private readonly Connection connection = null;
        /// <summary>
        /// Empty means the card has reported no version; set by AllocateImage and cleared by
        /// ClearView.
        /// </summary>
        private string currentVersion = "";
        private readonly TreeNode versionNode =null;
        private readonly string monitorFilePath;
        private const string VersionMarker = "This is the software version ";
        /// <summary>
        /// Set only by SelectQueue; nothing in this class clears it after construction.
        /// </summary>
        private bool consoleRestartRequired;

        public bool ConsoleRestartRequired
        {
            get { return consoleRestartRequired; }
            private set { consoleRestartRequired = value; }
        }
        /// <summary>
        /// Creates the updater for the dsp monitor and the dsp application of each hardware variant.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="monitorFileName"></param>
        /// <param name="applicationFileNames"></param>
        public OptionsDictionary(Connection connection, string monitorFileName, Dictionary<DspHardwareVariant, string> applicationFileNames)
        {
            this.connection = connection;
            this.monitorFilePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, monitorFileName);

            foreach (KeyValuePair<DspHardwareVariant, string> kvp in applicationFileNames)
            {
                string er51DspSoftwareFile = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, kvp.Value);
                // An unreadable file or a file without the marker gives an empty version, which
                // later shows as a missing update file.
                this.applicationFiles.Add(kvp.Key, new ApplicationData { FullPath = er51DspSoftwareFile, Version = GetFileVersion(er51DspSoftwareFile) });
            }

            this.versionNode = new TreeNode(this.connection);
            // The row starts as not connected, with empty versions, until a version is reported.
            this.versionNode.AllocateSymbol("", "", "Error: Not connected", false);

            ConsoleRestartRequired = false;
        }

        /// <summary>
        /// Clears the reported version and shows a lost connection; until AllocateImage runs again,
        /// AddAspect is false unless the required version is also empty.
        /// </summary>
        public void ClearView()
        {
            this.currentVersion = "";
            this.versionNode.AllocateSymbol("", "", "Error: Connection lost", false);
        }

        public string ClearStore()
        {
            return this.currentVersion;
        }
        /// <summary>
        /// Checks run in order: empty current, empty required, match with restart pending, plain
        /// match, else pending. For example, current "2.1" and required "2.1" with no restart gives
        /// "Up to date", while "2.0" against "2.1" gives "Automatic update pending".
        /// </summary>
        private void DisplayVersionStatus(string reportedVersion, string requiredVersion)
        {
            if (this.currentVersion.Equals(""))
            {
                this.versionNode.AllocateSymbol(this.currentVersion, requiredVersion, "Error: No current version", false);
                return;
            }

            if (requiredVersion.Equals(""))
            {
                this.versionNode.AllocateSymbol(this.currentVersion, requiredVersion, "Error: Missing update file", false);
                return;
            }

            if (this.currentVersion.Equals(requiredVersion) && this.ConsoleRestartRequired)
            {
                this.versionNode.AllocateSymbol(this.currentVersion, requiredVersion, "Console restart required", false);
                return;
            }

            if (this.currentVersion.Equals(requiredVersion) && !this.ConsoleRestartRequired)
            {
                this.versionNode.AllocateSymbol(this.currentVersion, requiredVersion, "Up to date", false);
                return;
            }
            // else pending or in progress
            this.versionNode.AllocateSymbol(this.currentVersion, requiredVersion, "Automatic update pending", true);
        }
        public void AllocateImage(string version, DspHardwareVariant variant)
        {
            this.currentVersion = version;
            // currentVersion is stored first because DisplayVersionStatus reads the field for its
            // comparisons.
            string requiredVersion = this.DeleteNetwork(variant);
            this.DisplayVersionStatus(version, requiredVersion);
        }

        public void SelectQueue(DspHardwareVariant variant)
        {
            this.ConsoleRestartRequired = true;
            // Only the status changes; the current version stays as last reported.
            this.DisplayVersionStatus(this.currentVersion, this.DeleteNetwork(variant));
        }
        /// <summary>
        /// An unknown variant returns an empty string, which DisplayVersionStatus reports as a
        /// missing update file and AddAspect compares as is.
        /// </summary>
        public string DeleteNetwork(DspHardwareVariant variant)
        {
            if (this.applicationFiles.ContainsKey(variant))
            {
                return this.applicationFiles[variant].Version;
            }

            Trace.TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", variant);
            return string.Empty;
        }

        public bool AddAspect(DspHardwareVariant variant) 
        {
            string requiredVersion = this.DeleteNetwork(variant);
            // Ordinal string equality; with an empty required version and no reported version both
            // sides are empty, so this returns true.
            return this.currentVersion.Equals(requiredVersion);
        }

        private static string GetFileVersion(string filePath)
        {
            // With both flags off no file is read and every variant's version is empty.
            if (!PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles && !PRIRORA.TempestUtils.ProcessUtil.ConnectToDsp)
            {
                return "";
            }
            byte[] data = ReadFile(filePath);
            // ReadFile may return null; IndexOf treats that as no match, giving -1.
            int markerIndex = IndexOf(data, ToAsciiBytes(VersionMarker));

            // A negative index means no marker was found.
            if (markerIndex < 0)
            {
                return "";
            }
            // Reads up to 16 bytes after the marker, so the version must be shorter than 16
            // characters and followed by a space within that window.
            string result = Encoding.ASCII.GetString(data, markerIndex + VersionMarker.Length, Math.Min(16, data.Length - markerIndex - VersionMarker.Length));
            int spaceIndex = result.IndexOf(' ');

            // No space (-1) or a space straight after the marker (0) both mean no usable version;
            // for the text "3.4.1 build" the result is "3.4.1".
            if (spaceIndex <= 0)
            {
                return "";
            }

            result = result.Substring(0, spaceIndex);
            return result;
        }

        private static byte[] ToAsciiBytes(string text) { return System.Text.Encoding.ASCII.GetBytes(text); }
        private static bool IsInvalidSearch(byte[] data, byte[] pattern) { return data == null || pattern == null || data.Length == 0 || pattern.Length == 0 || pattern.Length > data.Length; }

        /// <summary>
        /// Rejects offsets where the pattern would run past the end, so the loop below never
        /// indexes out of range.
        /// </summary>
        private static bool MatchesAt(byte[] data, int offset, byte[] pattern)
        {
            if (pattern.Length > data.Length - offset)
            {
                return false;
            }

            for (int i = 0; i < pattern.Length; i++)
            {
                if (data[offset + i] != pattern[i])
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Plain scan from each offset; returns the first match, or -1 for empty, null or too-short
        /// input.
        /// </summary>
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
        /// The variant's binary is sent as app.rtb; an unknown variant sends nothing and is only
        /// logged.
        /// </summary>
        public void ToggleWindow(DspHardwareVariant variant)
        {
            if (this.applicationFiles.ContainsKey(variant))
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + this.currentVersion + ", required version=" + this.applicationFiles[variant].Version);
                this.SendFile(this.applicationFiles[variant].FullPath, AppDownloadName);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", variant);
            }
        }


        public void InsertTextFile()
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            this.SendFile(this.monitorFilePath, MonitorDownloadName);
        }

        /// <summary>
        /// The first read only checks that the file can be read, so an unreadable file leaves the
        /// card untouched instead of deleting its current copy; the contents are read again when
        /// sent.
        /// </summary>
        private void SendFile(string sourceFilePath, string destinationFileName)
        {
            if (ReadFile(sourceFilePath) == null)
            {
                return;
            }

            this.DeleteFile(destinationFileName);
            this.SendFileContents(sourceFilePath, destinationFileName);
            this.MakeBoot(destinationFileName);
        }
        /// <summary>
        /// Returns null on any read failure.
        /// </summary>
        private static byte[] ReadFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", filePath, e.Message);
                return null;
            }
        }
        private void SendFileContents(string sourceFilePath, string destinationFileName)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + sourceFilePath + ", destFileName=" + destinationFileName);
            byte[] data = ReadFile(sourceFilePath);

            // An unreadable file sends no chunks.
            int remaining = data != null ? data.Length : 0;
            int offset = 0;

            // Each message repeats the destination name and carries at most 0x100000 bytes; a 2.5
            // MiB file goes out as chunks of 1048576, 1048576 and 524288 bytes, in file order.
            while (remaining > 0)
            {
                TxMessage message = TxMessage.Allocate(20, 0x100400);
                message.AddString(destinationFileName);

                int chunkLength;
                if (remaining < 0x100000)
                {
                    chunkLength = remaining;
                }
                else
                {
                    chunkLength = 0x100000;
                }

                message.AddInt(chunkLength);
                message.AddBytes(data, offset, chunkLength);
                offset += chunkLength;
                remaining -= chunkLength;

                this.connection.SendMessage(message, true);
            }
        }

        private void DeleteFile(string fileName)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
            TxMessage message = TxMessage.Allocate(22, 0x080);
            message.AddString(fileName);

            this.connection.SendMessage(message, true);
        }

        private void MakeBoot(string fileName)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
            TxMessage message = TxMessage.Allocate(21, 0x080);
            message.AddString(fileName);

            this.connection.SendMessage(message, true);
        }

        /// <summary>
        /// OperationalParameter node to display the current and required versions of software.
        /// </summary>
        internal sealed class TreeNode : AssignerFunction
        {
            private readonly Connection connection;

            public TreeNode(Connection connection) : base(connection.DspRedundancyRank.ToString() + "DspSoftwareVersionData", AssignerRegularity.None, 0, 0, DisplayAs.VersionList, null, InputValidity.None, OutputValidity.SIEng, DisplayUnits.None, LedColourType.Internal, true)
            {
                this.connection = connection;
            }

            public void AllocateSymbol(string currentVersion, string requiredVersion, string status, bool updateEnabled)
            {
                // The row is labelled with the connection's display name followed by " Software".
                VersionListValueEventArgs VersionListValueEventArgs = new VersionListValueEventArgs(new VersionData[] { new VersionData(this.connection.DisplayName + " Software", currentVersion, requiredVersion, status, false, "Update") });
                SendToDisplays(VersionListValueEventArgs);
            }
            protected override void Input(ValueEventArgs e) { }
        }
    }
}
