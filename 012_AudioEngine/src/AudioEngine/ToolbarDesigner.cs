/*
 * Tracks whether the software running on a DSP matches the version embedded in the app file for
 * its hardware variant, and publishes the comparison through the nested ConfigSite. It also
 * uploads app or monitor files to the DSP. The constructor reads each app file's version once.
 * OrderActivity records the reported version and publishes a status, FormatVector clears it on
 * connection loss, and ViewDialog compares it. An upload sends a delete, the file in chunks, then
 * a boot command for one destination name over the shared Connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    internal class ToolbarDesigner {
        private readonly string monitorFilePath;
        /// <summary>
        /// Every variant's app file is stored on the DSP under this single name.
        /// </summary>
        private const string appFileName = "app.rtb";
        private const string monitorFileName = "mon.rtb";
        /// <summary>
        /// Searched for as ASCII bytes in each app file; the version text follows it directly.
        /// </summary>
        private const string versionMarker = "This is the software version ";

        private readonly Connection connection;

        private readonly ConfigSite versionFunction;
        /// <summary>
        /// Filled only in the constructor; versions are read then and not refreshed if the files
        /// change later.
        /// </summary>
        private readonly Dictionary<DspHardwareVariant, AppFileInfo> appFiles = new Dictionary<DspHardwareVariant, AppFileInfo>();
        /// <summary>
        /// Empty means no version is known, either before the first report or after FormatVector.
        /// </summary>
        private string currentVersion = "";

        private struct AppFileInfo {
            private string fullPath;
            private string version;

            public string FullPath { get => fullPath;
                set => fullPath = value; }

            public string Version { get => version;
                set => version = value; }
        }

        /// <summary>
        /// Paths are relative to the executable directory. A missing or unreadable file still gets
        /// an entry, with an empty version. The initial status shows not connected.
        /// </summary>
        public ToolbarDesigner(Connection connection, string monitorFile, Dictionary<DspHardwareVariant, string> appFileNames)
        {
            this.connection = connection;
            monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFile);
            foreach (KeyValuePair<DspHardwareVariant, string> entry in appFileNames)
            {
                string fullPath = Path.Combine(ProcessUtil.ExecutableDirectory, entry.Value);
                appFiles.Add(entry.Key, new AppFileInfo { FullPath = fullPath, Version = ReadVersionFromFile(fullPath) });
            }

            versionFunction = new ConfigSite(this.connection);
            versionFunction.RegisterConnection("", "", "Error: Not connected", false);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);

        /// <summary>
        /// After this, ViewDialog is true only for a variant whose required version is also empty.
        /// </summary>
        public void FormatVector() {
            currentVersion = "";
            versionFunction.RegisterConnection("", "", "Error: Connection lost", false);
        }

        public string SearchProject() {
            return currentVersion;
        }

        /// <summary>
        /// Status order: empty reported version, then missing required version, then exact match.
        /// Example: reported 1.2.3 against required 1.2.3 shows up to date. Against required 1.2.4
        /// it shows an update pending, the only case that passes true.
        /// </summary>
        public void OrderActivity(string version, DspHardwareVariant variant) {
            currentVersion = version;
            string tmp = ClosePage(variant);

            if (currentVersion.Equals("")) {
                versionFunction.RegisterConnection(currentVersion, tmp, "Error: No current version", false);
            }
            else {
                if (tmp.Equals("")) {
                    versionFunction.RegisterConnection(currentVersion, tmp, "Error: Missing update file", false);
                }
                else {
                    if (currentVersion.Equals(tmp)) {
                        versionFunction.RegisterConnection(currentVersion, tmp, "Up to date", false);
                    }
                    else {
                        versionFunction.RegisterConnection(currentVersion, tmp, "Automatic update pending", true);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown variant traces an error and returns empty, the same value as a known file
        /// with no readable version.
        /// </summary>
        public string ClosePage(DspHardwareVariant variant) {
            if (appFiles.ContainsKey(variant))
            {
                return appFiles[variant].Version;
            }
            ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", variant);
            return string.Empty;
        }

        /// <summary>
        /// Plain string equality, so two empty versions count as matching.
        /// </summary>
        public bool ViewDialog(DspHardwareVariant variant) {
            string tmp = ClosePage(variant);
            return currentVersion.Equals(tmp);
        }

        /// <summary>
        /// Reads the file only when one of the two ProcessUtil flags is set; otherwise it returns
        /// empty. Up to 16 bytes after the marker are decoded and cut at the first space, e.g. the
        /// marker followed by "4.1.7 build" gives 4.1.7. Empty comes back when those bytes hold no
        /// space, when a space follows the marker directly, when the marker is missing or when the
        /// file cannot be read.
        /// </summary>
        private static string ReadVersionFromFile(string filePath) {
            if (ProcessUtil.AccessUpdateFiles || ProcessUtil.ConnectToDsp)
            {
                byte[] version = ReadFile(filePath);
                int index = FindPattern(version, ToAsciiBytes(versionMarker));
                if (index >= 0) {
                    // Math.Min keeps the read inside the array when the marker sits near the end
                    // of the file.
                    string loadVersion = System.Text.Encoding.ASCII.GetString(version, index + versionMarker.Length, Math.Min(16, version.Length - index - versionMarker.Length));
                    int stopDisplay = loadVersion.IndexOf(' ');
                    if (stopDisplay > 0) {
                        loadVersion = loadVersion.Substring(0, stopDisplay);
                        return loadVersion;
                    }
                }
                return "";
            }
            return "";
        }

        private static byte[] ToAsciiBytes(string text) {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// A null or empty input, or a pattern longer than the data, can never match.
        /// </summary>
        private static bool IsInvalidSearch(byte[] data, byte[] pattern) {
            return (data == null ||
                    pattern == null ||
                    data.Length == 0 ||
                    pattern.Length == 0 ||
                    pattern.Length > data.Length);
        }

        /// <summary>
        /// The length check stops the comparison from running past the end of data near its tail.
        /// </summary>
        private static bool MatchesAt(byte[] data, int offset, byte[] pattern) {
            if (pattern.Length > (data.Length - offset))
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
        /// Scans every offset and returns the first match, or -1; offsets too close to the end are
        /// rejected by MatchesAt.
        /// </summary>
        private static int FindPattern(byte[] data, byte[] pattern) {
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
        /// The variant's file is sent under appFileName whatever its source name; an unknown
        /// variant only logs.
        /// </summary>
        public void NavigateDomain(DspHardwareVariant variant) {
            if (appFiles.ContainsKey(variant))
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + currentVersion + ", required version=" + appFiles[variant].Version);
                UpdateFile(appFiles[variant].FullPath, appFileName);
            }
            else
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", variant);
            }
        }

        public void AddAspect() {
            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            UpdateFile(monitorFilePath, monitorFileName);
        }

        /// <summary>
        /// Reads the source first so the DSP copy is not deleted when the source cannot be read.
        /// Delete, send and boot then go out in that order. The file is read again inside SendFile.
        /// </summary>
        private void UpdateFile(string srcFilePath, string destFileName) {
            if (ReadFile(srcFilePath) == null) {
                return;
            }
            DeleteFile(destFileName);

            SendFile(srcFilePath, destFileName);

            MakeBoot(destFileName);
        }

        private static byte[] ReadFile(string filePath) {
            try {
                return File.ReadAllBytes(filePath);
            } catch (Exception ex) {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", filePath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the file in chunks of at most 1 MiB. Each message repeats the destination name and
        /// carries the chunk length. Example: a 2.5 MiB file goes as 1 MiB, 1 MiB, 0.5 MiB. An
        /// empty file sends no chunks, yet UpdateFile still issues the boot.
        /// </summary>
        private void SendFile(string srcFilePath, string destFileName) {
            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" + destFileName);

            byte[] content = ReadFile(srcFilePath);

            int fileSize = content == null ? 0 : content.Length;
            int index = 0;

            while (fileSize > 0) {
                // Capacity leaves 2048 bytes beyond the largest chunk for the name and length
                // fields.
                TxMessage message = TxMessage.Allocate((ushort)CommandCode.FILE_TO_DSP, 1024 * 1024 + 2048);    //Command to receive file data sent to the DSP
                message.AddString(destFileName);

                int payloadLength;
                if (fileSize < (1024 * 1024)) {
                    payloadLength = fileSize;
                }
                else {
                    payloadLength = (1024 * 1024);
                }
                message.AddInt(payloadLength);
                message.AddBytes(content, index, payloadLength);
                index += payloadLength;
                fileSize -= payloadLength;

                connection.SendMessage(message, true);
            }
        }

        /// <summary>
        /// Asks the DSP to remove its copy of the named file, which UpdateFile does before the new
        /// content is sent.
        /// </summary>
        private void DeleteFile(string fileName) {
            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);

            TxMessage message = TxMessage.Allocate((ushort)CommandCode.DRIVE_FILE_DELETE, 128);
            message.AddString(fileName);

            connection.SendMessage(message, true);
        }

        /// <summary>
        /// Sent last in UpdateFile, naming the file just transferred.
        /// </summary>
        private void MakeBoot(string fileName) {
            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);

            TxMessage message = TxMessage.Allocate((ushort)CommandCode.BOOT_DSP_CODE, 128);
            message.AddString(fileName);

            connection.SendMessage(message, true);
        }

        /// <summary>
        /// Publishes a one-entry version list to displays. Its name starts with the connection's
        /// redundancy rank, and it takes no input.
        /// </summary>
        internal sealed class ConfigSite : AssignerFunction {
            private readonly Connection connection;

            public ConfigSite(Connection connection) : base(connection.DspRedundancyRank + "DspSoftwareVersionData", AssignerRegularity.Global, 0, 0, DisplayAs.Custom, null, InputValidity.NoIn, OutputValidity.RemOut,
                DisplayUnits.NoUnits, LedColourType.Standard, true) {
                this.connection = connection;
            }

            /// <summary>
            /// The entry is labelled with the connection's display name followed by Software.
            /// </summary>
            public void RegisterConnection(string currentVersion, string requiredVersion, string status, bool updatePending) {
                VersionListValueEventArgs vData = new VersionListValueEventArgs(new[] {
                    new VersionData(connection.DisplayName + " Software", currentVersion, requiredVersion, status, false, 0, 0, 0),
                });
                SendToDisplays(vData);
            }

            protected override void Input(ValueEventArgs e) {
            } //Never called
        }
    }
}
