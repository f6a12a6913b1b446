/*
 * Tracks the DSP's running software version against the version stored in each hardware variant's
 * app file, shows the comparison on a display function, and pushes app or monitor files to the
 * DSP. The constructor resolves file paths next to the executable and reads each app file's
 * embedded version once. UnregisterXmlFile records the version the DSP reports and refreshes the
 * status, IncreaseDeployment marks that a console restart is needed, and ConnectPane clears the
 * version when the connection is lost. FormatAssistant and ChangeBuilder send a file as a delete
 * request, one or more write chunks, then a make-boot request, in that order, through the shared
 * Connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class OptionsSerializer
    {
        private readonly string monitorFilePath;
        private readonly Connection connection;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DspSoftwareUpdater",
            System.Diagnostics.SourceLevels.Information);
        private const string AppFileName = "app.rtb";
        private const string MonitorFileName = "mon.rtb";
        private const string VersionMarker = "This is the software version ";
        /// <summary>
        /// Each write message carries up to 1 MiB of file data; the extra 1024 bytes of capacity
        /// leave room for the file name and the length int.
        /// </summary>
        private const int MaxSendLength = 1024 * 1024;
        private const int SendMessageCapacity = MaxSendLength + 1024;
        private readonly Dictionary<DspHardwareVariant, AppFileInfo> appFiles =
            new Dictionary<DspHardwareVariant, AppFileInfo>();
        /// <summary>
        /// An empty string means no version is known; the field starts empty and ConnectPane resets
        /// it.
        /// </summary>
        private string currentVersion = "";
        private readonly EmulatorSerializer versionFunction;
        /// <summary>
        /// Set only by the constructor (false) and by IncreaseDeployment (true); nothing in this
        /// class clears it afterwards.
        /// </summary>
        private bool consoleRestartRequired;

        public OptionsSerializer(Connection connection, string monitorFileName,
            Dictionary<DspHardwareVariant, string> appFileNames)
        {
            this.connection = connection;
            monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFileName);
            foreach (var entry in appFileNames)
            {
                var fullPath = Path.Combine(ProcessUtil.ExecutableDirectory, entry.Value);
                appFiles.Add(entry.Key,
                    new AppFileInfo {FullPath = fullPath, Version = ReadFileVersion(fullPath)});
            }

            versionFunction = new EmulatorSerializer(this.connection);
            // Until a version arrives, the display shows empty versions with a not-connected
            // error.
            versionFunction.CopyCommand("", "", "Error: Not connected", false);
            ConsoleRestartRequired = false;
        }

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

        public bool ConsoleRestartRequired
        {
            get { return consoleRestartRequired; }
            private set { consoleRestartRequired = value; }
        }

        /// <summary>
        /// Clearing currentVersion also makes CleanProcess compare against an empty string until
        /// UnregisterXmlFile runs again.
        /// </summary>
        public void ConnectPane()
        {
            currentVersion = "";
            versionFunction.CopyCommand("", "", "Error: Connection lost", false);
        }

        public string ProcessDrive()
        {
            return currentVersion;
        }

        /// <summary>
        /// The checks run in a fixed order, so an empty current version takes priority over a
        /// missing update file. With current 1.2 and required 1.2 the status is Up to date, or
        /// Console restart required once IncreaseDeployment has run. With 1.1 against 1.2 the
        /// status is Automatic update pending, the only case that passes true for updatePending.
        /// </summary>
        private void UpdateStatus(string current, string required)
        {
            if (currentVersion.Equals(""))
            {
                versionFunction.CopyCommand(currentVersion, required, "Error: No current version", false);
                return;
            }

            if (required.Equals(""))
            {
                versionFunction.CopyCommand(currentVersion, required, "Error: Missing update file", false);
                return;
            }

            if (currentVersion.Equals(required) && ConsoleRestartRequired)
            {
                versionFunction.CopyCommand(currentVersion, required, "Console restart required", false);
                return;
            }

            if (currentVersion.Equals(required) && !ConsoleRestartRequired)
            {
                versionFunction.CopyCommand(currentVersion, required, "Up to date", false);
                return;
            }

            versionFunction.CopyCommand(currentVersion, required, "Automatic update pending", true);
        }

        /// <summary>
        /// The version the DSP reports is stored before the status is recomputed for that variant.
        /// </summary>
        public void UnregisterXmlFile(string version, DspHardwareVariant variant)
        {
            currentVersion = version;
            var required = RegisterAssistant(variant);
            UpdateStatus(version, required);
        }

        /// <summary>
        /// When the versions already match, this moves the status to Console restart required.
        /// </summary>
        public void IncreaseDeployment(DspHardwareVariant variant)
        {
            ConsoleRestartRequired = true;
            UpdateStatus(currentVersion, RegisterAssistant(variant));
        }

        /// <summary>
        /// An unknown variant is logged and returns an empty string, which UpdateStatus shows as a
        /// missing update file.
        /// </summary>
        public string RegisterAssistant(DspHardwareVariant variant)
        {
            if (appFiles.ContainsKey(variant))
            {
                return appFiles[variant].Version;
            }

            Trace.TraceEvent(TraceEventType.Error, 0,
                "Required version is not known for DspHardwareVariant {0}",
                variant);
            return String.Empty;
        }

        /// <summary>
        /// True only on an exact string match, so an empty current version against an unknown
        /// variant (both empty) also returns true.
        /// </summary>
        public bool CleanProcess(DspHardwareVariant variant)
        {
            var required = RegisterAssistant(variant);
            return currentVersion.Equals(required);
        }

        /// <summary>
        /// Reads the file only when either ProcessUtil flag is on; otherwise the version is empty
        /// and the file is not touched. A marker that is missing or sits at offset 0 gives an empty
        /// version. Otherwise the 16 ASCII bytes after the marker are cut at their first space, so
        /// 4.10 followed by a space becomes 4.10. Sixteen bytes with no space, or with a leading
        /// space, give an empty version.
        /// </summary>
        private static string ReadFileVersion(string filePath)
        {
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles || PRIRORA.TempestUtils.ProcessUtil.ConnectToDsp)
            {
                var fileBytes = ReadFile(filePath);
                var pos = FindPattern(fileBytes, ToAsciiBytes(VersionMarker));
                if (pos > 0)
                {
                    var versionString =
                        Encoding.ASCII.GetString(fileBytes, pos + VersionMarker.Length, 16);
                    var idx = versionString.IndexOf(' ');
                    if (idx > 0)
                    {
                        versionString = versionString.Substring(0, idx);
                        return versionString;
                    }
                }

                return "";
            }

            return "";
        }

        private static byte[] ToAsciiBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Null, empty, or a pattern longer than the data cannot match; FindPattern turns this into
        /// -1, which also covers a null returned by ReadFile.
        /// </summary>
        private static bool IsInvalidSearch(byte[] data, byte[] pattern)
        {
            return data == null || pattern == null ||
                   data.Length == 0 || pattern.Length == 0 ||
                   pattern.Length > data.Length;
        }

        /// <summary>
        /// Returns false when the pattern would run past the end of the data, so indexing stays in
        /// range.
        /// </summary>
        private static bool MatchesAt(byte[] data, int offset, byte[] pattern)
        {
            if (pattern.Length > data.Length - offset)
            {
                return false;
            }

            for (var i = 0; i < pattern.Length; ++i)
            {
                if (data[offset + i] != pattern[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A plain left-to-right scan that returns the first offset where the whole pattern
        /// matches, or -1.
        /// </summary>
        private static int FindPattern(byte[] data, byte[] pattern)
        {
            if (IsInvalidSearch(data, pattern))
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
        /// Whatever its source name, the app file lands on the DSP as app.rtb.
        /// </summary>
        public void FormatAssistant(DspHardwareVariant variant)
        {
            if (appFiles.ContainsKey(variant))
            {
                Trace.TraceEvent(
                    TraceEventType.Information, 0,
                    "Updating dsp code: current version=" +
                    currentVersion + ", required version=" +
                    appFiles[variant].Version);
                UpdateFile(appFiles[variant].FullPath, AppFileName);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Unknown DSP app file info for hardware variant {0}.",
                    variant);
            }
        }

        public void ChangeBuilder()
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            UpdateFile(monitorFilePath, MonitorFileName);
        }

        /// <summary>
        /// The source is read first to check it exists before anything is sent, so an unreadable
        /// file leaves the DSP's copy untouched; SendFile then reads it again for the data.
        /// </summary>
        private void UpdateFile(string sourceFilePath, string destFileName)
        {
            if (ReadFile(sourceFilePath) == null)
            {
                return;
            }

            DeleteFile(destFileName);
            SendFile(sourceFilePath, destFileName);
            MakeBoot(destFileName);
        }

        private static byte[] ReadFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadFile: file '{0}' failed with '{1}'", filePath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Splits the file into messages of at most 1 MiB of data. For example, 2.5 MiB goes out as
        /// 1 MiB, 1 MiB, then 0.5 MiB. A file that cannot be read sends nothing; UpdateFile then
        /// skips the delete and MakeBoot.
        /// </summary>
        private void SendFile(string sourceFilePath, string destFileName)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                "SendFile dsp srcFilePath=" + sourceFilePath + ", destFileName=" + destFileName);
            var bytes = ReadFile(sourceFilePath);
            var remaining = bytes?.Length ?? 0;
            var dataOffset = 0;
            while (remaining > 0)
            {
                // Each chunk is a separate WriteDataToNewFile message carrying the destination
                // name, then the chunk length as an int, then that many bytes from dataOffset.
                var req = TxMessage.Allocate((int) TxMessage.DspReqCmd.WriteDataToNewFile,
                    SendMessageCapacity);
                req.AddString(destFileName);
                int sendLength;
                if (remaining < MaxSendLength)
                {
                    sendLength = remaining;
                }
                else
                {
                    sendLength = MaxSendLength;
                }

                req.AddInt(sendLength);
                req.AddBytes(bytes, dataOffset, sendLength);
                dataOffset += sendLength;
                remaining -= sendLength;
                connection.SendMessage(req, true);
            }
        }

        private void DeleteFile(string fileName)
        {
            Trace.TraceEvent(
                TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
            // The 128-byte capacity has to hold the file name; the names passed here are the short
            // fixed constants.
            var req = TxMessage.Allocate((int) TxMessage.DspReqCmd.DeleteFile, 128);
            req.AddString(fileName);
            connection.SendMessage(req, true);
        }

        private void MakeBoot(string fileName)
        {
            Trace.TraceEvent(
                TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
            var req = TxMessage.Allocate((int) TxMessage.DspReqCmd.MakeBoot, 128);
            req.AddString(fileName);
            connection.SendMessage(req, true);
        }

        /// <summary>
        /// A display-only function whose name is the connection's redundancy rank plus a fixed
        /// suffix; its Input does nothing, so user input on it is ignored.
        /// </summary>
        internal sealed class EmulatorSerializer : AssignerFunction
        {
            private readonly Connection connection;

            public EmulatorSerializer(Connection connection)
                : base(connection.DspRedundancyRank + "DspSoftwareVersionData",
                    AssignerRegularity.Advanced, 0, 0,
                    DisplayAs.DspUploadProgressUI, null, InputValidity.NumericInclusiveEdge,
                    OutputValidity.NumericExclusiveEither, DisplayUnits.Decibels,
                    LedColourType.AudioLevel, true)
            {
                this.connection = connection;
            }

            /// <summary>
            /// Builds a one-row version list labelled with the connection's display name and the
            /// given versions and status, then sends it to the displays.
            /// </summary>
            public void CopyCommand(string currentVersion, string requiredVersion, string status,
                bool updatePending)
            {
                var data = new VersionListValueEventArgs(new[]
                {
                    new VersionData(
                        connection.DisplayName + " Software",
                        currentVersion, requiredVersion, status, false, "Update", 0, 0, 0,
                        null)
                });
                SendToDisplays(data);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
