/*
 * Tracks the software version running on the DSP against the versions of update files shipped
 * beside the executable, and sends those files to the DSP over a Connection. The constructor reads
 * each variant's required version from its app file once, and VersionDataFunction publishes the
 * comparison to the displays. SetCurrentVersion and OnConnectionLost change the shared
 * currentVersion and the displayed status. UpdateApp and UpdateMonitor transfer a file by deleting
 * it on the DSP, sending it in chunks and then sending the MakeBootFile message for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;
using TempestProcessUtil = PRIRORA.UtilsLib.ProcessUtil;

namespace AudioEngine
{
    internal class DspSoftwareUpdater
    {
        #region structures

        /// <summary>
        /// Pairs a variant's full app file path with the version read from that file at
        /// construction.
        /// </summary>
        private struct AppFileInfo
        {
            private string fullPath;
            private string version;

            public string FullPath
            {
                get { return fullPath; }
                set { fullPath = value; }
            }

            public string Version
            {
                get { return version; }
                set { version = value; }
            }
        }

        #endregion //structures

        #region initialisers

        #endregion //initialisers

        #region members

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);

        /// <summary>
        /// Empty means no version is known, both before the first SetCurrentVersion and after a
        /// lost connection.
        /// </summary>
        private string currentVersion = "";
        private readonly string monitorFilePath;
        private const string AppFileName = "app.rtb";
        private const string MonitorFileName = "mon.rtb";
        private const string VersionMarker = "This is the software version ";
        private readonly Connection connection;
        private readonly VersionDataFunction versionDataFunction;
        /// <summary>
        /// Filled only in the constructor, so the versions reflect the files as they were then.
        /// </summary>
        private readonly Dictionary<DspHardwareVariant, AppFileInfo> appFiles = new Dictionary<DspHardwareVariant, AppFileInfo>();
        #endregion //members

        #region public

        /// <summary>
        /// Both file names are resolved against the executable directory. Only app files get a
        /// version; the monitor file's version is not read. If version reading is disabled or a
        /// file lacks the marker, that variant's required version is empty.
        /// </summary>
        public DspSoftwareUpdater(Connection connection, string monitorFileName, Dictionary<DspHardwareVariant, string> appFileNames)
        {
            this.connection = connection;
            this.monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFileName);

            foreach (KeyValuePair<DspHardwareVariant, string> kvp in appFileNames)
            {
                var fullPath = Path.Combine(ProcessUtil.ExecutableDirectory, kvp.Value);
                this.appFiles.Add(kvp.Key, new AppFileInfo { FullPath = fullPath, Version = ReadVersionFromFile(fullPath) });
            }

            versionDataFunction = new VersionDataFunction(this.connection);
            // The display shows an error state until a version is reported.
            versionDataFunction.SetVersionData("", "", "Error: Not connected", false);
        }

        

        public void OnConnectionLost()
        {
            currentVersion = "";
            versionDataFunction.SetVersionData("", "", "Error: Connection lost", false);
        }

        public string GetCurrentVersion()
        {
            return currentVersion;
        }

        /// <summary>
        /// Checks run in order: no current version, then no required version, then equal versions,
        /// else an update is pending. For current 2.1 and required 2.3 the status is Automatic
        /// update pending; that case is the only one that sets the pending flag.
        /// </summary>
        public void SetCurrentVersion(string version, DspHardwareVariant hardwareVariant)
        {
            currentVersion = version;
            var requiredVersion = GetRequiredVersion(hardwareVariant);

            if (currentVersion.Equals(""))
            {
                versionDataFunction.SetVersionData(currentVersion, requiredVersion, "Error: No current version", false);
                return;
            }

            if (requiredVersion.Equals(""))
            {
                versionDataFunction.SetVersionData(currentVersion, requiredVersion, "Error: Missing update file", false);

                return;
            }

            if (currentVersion.Equals(requiredVersion))
            {
                versionDataFunction.SetVersionData(currentVersion, requiredVersion, "Up to date", false);

                return;
            }

            versionDataFunction.SetVersionData(currentVersion, requiredVersion, "Automatic update pending", true);
        }

        /// <summary>
        /// Returns empty for a variant with no app file entry, which SetCurrentVersion then reports
        /// as a missing update file.
        /// </summary>
        public string GetRequiredVersion(DspHardwareVariant hardwareVariant)
        {
            if (appFiles.ContainsKey(hardwareVariant))
            {
                return appFiles[hardwareVariant].Version;
            }
            Log.TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", hardwareVariant);
            return string.Empty;
        }

        /// <summary>
        /// Uses plain string equality, so when both the current and the required version are empty
        /// this returns true.
        /// </summary>
        public bool IsUpToDate(DspHardwareVariant hardwareVariant)
        {
            var requiredVersion = GetRequiredVersion(hardwareVariant);
            return currentVersion.Equals(requiredVersion);
        }

        #endregion //public

        #region private

        /// <summary>
        /// Returns empty without touching the disk unless AccessUpdateFiles or ConnectToDsp is set.
        /// </summary>
        private static string ReadVersionFromFile(string filePath)
        {
            if (TempestProcessUtil.AccessUpdateFiles || TempestProcessUtil.ConnectToDsp)
            {
                var fileContentBytes = ReadFile(filePath);
                int index = IndexOf(fileContentBytes, GetAsciiBytes(VersionMarker));

                // -1 means the marker was not found; a null file read gives -1 here.
                if (index < 0)
                {
                    return "";
                }

                // Reads a window of up to 16 bytes after the marker. If fewer than 16 bytes follow it,
                // the window is shortened to what remains. The version ends at the first space, so a version of 16 or
                // more characters with no space inside the window returns empty.
                var textFromStart = Encoding.ASCII.GetString(fileContentBytes, index + VersionMarker.Length, Math.Min(16, fileContentBytes.Length - (index + VersionMarker.Length)));
                var firstSpaceIndex = textFromStart.IndexOf(' ');

                // A space at index 0 also returns empty. So does a marker at the very end of the
                // file, where the window has length 0 and holds no space.
                if (firstSpaceIndex <= 0)
                {
                    return "";
                }

                // Example: the bytes 3.4.17 build 9 after the marker give 3.4.17.
                textFromStart = textFromStart.Substring(0, firstSpaceIndex);

                return textFromStart;
            }
            return "";
        }

        private static byte[] GetAsciiBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Any of these conditions makes IndexOf report not found without scanning.
        /// </summary>
        private static bool IsSearchInvalid(byte[] data, byte[] pattern)
        {
            return data == null || pattern == null || 
                data.Length == 0 || pattern.Length == 0 || 
                pattern.Length > data.Length;
        }

        private static bool MatchesAt(byte[] data, int position, byte[] pattern)
        {
            // Stops a match that starts near the end of data from reading past the array.
            if (pattern.Length > data.Length - position)
            {
                return false;
            }

            for (var i = 0; i < pattern.Length; ++i)
            {
                if (data[position + i] != pattern[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans from the start and returns the first match; each position compares bytes until one
        /// differs or the whole pattern matches.
        /// </summary>
        private static int IndexOf(byte[] data, byte[] pattern)
        {
            if (IsSearchInvalid(data, pattern))
            {
                return -1;
            }

            for (var i = 0; i < data.Length; ++i)
            {
                if (MatchesAt(data, i, pattern))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// An unknown variant is only logged; nothing is sent.
        /// </summary>
        public void UpdateApp(DspHardwareVariant hardwareVariant)
        {
            if (appFiles.ContainsKey(hardwareVariant))
            {
                Log.TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + currentVersion + ", required version=" + appFiles[hardwareVariant].Version);
                UpdateFile(appFiles[hardwareVariant].FullPath, AppFileName);
                return;
            }
            Log.TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", hardwareVariant);
        }

        public void UpdateMonitor()
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            UpdateFile(monitorFilePath, MonitorFileName);
        }

        /// <summary>
        /// The source is read first so that an unreadable file sends nothing, which leaves the file
        /// on the DSP untouched. Otherwise the delete, the chunks and the boot message go in that
        /// order over the same connection.
        /// </summary>
        private void UpdateFile(string srcFilePath, string destFileName)
        {
            if (ReadFile(srcFilePath) == null)
            {
                return;
            }

            DeleteFile(destFileName);
            SendFile(srcFilePath, destFileName);
            MakeBootFile(destFileName);
        }

        /// <summary>
        /// Logs and returns null on any failure, including a missing file; callers treat null as no
        /// file.
        /// </summary>
        private static byte[] ReadFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", filePath, ex.Message);

                return null;
            }
        }

        private void SendFile(string srcFilePath, string destFileName)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" + destFileName);

            var contentAllBytes = ReadFile(srcFilePath);
            // A null read gives length 0, so no chunk is sent.
            int length = contentAllBytes != null ? contentAllBytes.Length : 0;
            var index = 0;

            // Sends the file in chunks of at most 1048576 bytes, each with its own message
            // carrying the file name and chunk size. A 2500000-byte file goes as 1048576, 1048576
            // and 402848. The message is allocated at 1049600, which leaves 1024 bytes for the
            // name and size fields. An empty file sends nothing, but the delete and
            // boot messages are still sent.
            while (length > 0)
            {
                var message = TxMessage.Allocate(20, 1049600);
                message.AddString(destFileName);
                int sendSize;

                if (length < 1048576)
                {
                    sendSize = length;
                }
                else
                {
                    sendSize = 1048576;
                }

                message.AddInt(sendSize);
                message.AddBytes(contentAllBytes, index, sendSize);
                // index moves forward by each chunk, so the chunks are sent in file order with no
                // gaps.
                index += sendSize;
                length -= sendSize;

                connection.SendMessage(message, true);
            }
        }

        private void DeleteFile(string fileName)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
            // Carries only the file name; UpdateFile sends it before any chunk.
            var message = TxMessage.Allocate(22, 128);
            message.AddString(fileName);
            connection.SendMessage(message, true);
        }

        private void MakeBootFile(string fileName)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
            var message = TxMessage.Allocate(21, 128);
            message.AddString(fileName);
            connection.SendMessage(message, true);
        }

        #endregion //private

        #region overrides

        #endregion //overrides

        #region event handlers

        #endregion //event handlers

        #region inner classes

        /// <summary>
        /// Its function name is the connection's DspRedundancyRank followed by
        /// DspSoftwareVersionData.
        /// </summary>
        internal sealed class VersionDataFunction : AssignerFunction
        {
            private readonly Connection connection;

            public VersionDataFunction(Connection connection)
                : base(
                    connection.DspRedundancyRank + "DspSoftwareVersionData", AssignerRegularity.PerConsole, 0, 0,
                    DisplayAs.DisplayAsVersionData, null, InputValidity.InputInvalid, OutputValidity.OutputValid,
                    DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.connection = connection;
            }

            /// <summary>
            /// Each call replaces the displayed list with a single row, labelled with the
            /// connection's display name followed by Software.
            /// </summary>
            public void SetVersionData(string currentVersion, string requiredVersion, string status, bool updatePending)
            {
                var versionListValueEventArgs = new VersionListValueEventArgs(
                    new[]
                    {
                        new VersionData(connection.DisplayName + " Software", currentVersion, requiredVersion, status, false, "Update", 0, 0, 0)
                    });

                SendToDisplays(versionListValueEventArgs);
            }

            /// <summary>
            /// Input from the displays is ignored; this function only sends output.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        #endregion //inner classes
    }
}
