/*
 * Compares the software version a DSP reports with the version embedded in update files beside the
 * executable, shows the result through the nested Assembly display function, and pushes app or
 * monitor files to the DSP over a Connection. The constructor resolves each hardware variant's app
 * file path and reads its version once, by searching the file's bytes for an ASCII marker.
 * ReduceOptions stores the version the DSP reports and refreshes the display. DisconnectPackage
 * marks that a console restart is needed, and DetachDirectory clears the stored version when the
 * link drops. UncheckProject and NavigateMemory send a file as a delete message, then chunked
 * write messages, then a make-boot message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Software;
using PRIRORA.NetworkTypes.Widget.Widget;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class IconSet
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);

        /// <summary>
        /// Absolute path, resolved once in the constructor against the executable's directory.
        /// </summary>
        private readonly string monitorFilePath;

        private const string AppFileName = "app.rtb";
        private const string MonitorFileName = "mon.rtb";
        /// <summary>
        /// Text searched for in each app file. The version is the text that follows it, up to the
        /// first space.
        /// </summary>
        private const string VersionMarker = "This is the software version ";

        private readonly Connection connection;
        private readonly Assembly versionFunction;
        /// <summary>
        /// Version last passed to ReduceOptions. It is empty before the first report and again
        /// after DetachDirectory.
        /// </summary>
        private string dspVersion = "";
        /// <summary>
        /// Only the constructor sets this to false. Once DisconnectPackage sets it, it stays set
        /// for the life of the object.
        /// </summary>
        private bool consoleRestartRequired;

        /// <summary>
        /// Filled once in the constructor. Versions are not read again if the files change on disk
        /// later.
        /// </summary>
        private readonly Dictionary<DspHardwareVariant, AppFileInfo> appFiles = new Dictionary<DspHardwareVariant, AppFileInfo>();

        public IconSet(Connection connection, string monitorFileName, Dictionary<DspHardwareVariant, string> appFileNames)
        {
            this.connection = connection;
            monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFileName);

            // Keys come from a dictionary, so Add cannot meet a duplicate. Each file may be read
            // in full here to extract its version.
            foreach (var kvp in appFileNames)
            {
                var fullFileName = Path.Combine(ProcessUtil.ExecutableDirectory, kvp.Value);
                appFiles.Add(kvp.Key, new AppFileInfo
                {
                    FullPath = fullFileName,
                    Version = ReadVersion(fullFileName)
                });
            }

            // The display exists from construction and shows the not-connected state until a
            // version is reported.
            versionFunction = new Assembly(this.connection);
            versionFunction.PrintForm("", "", "Error: Not connected", false);

            ConsoleRestartRequired = false;
        }

        public bool ConsoleRestartRequired
        {
            get { return consoleRestartRequired; }
            private set { consoleRestartRequired = value; }
        }

        /// <summary>
        /// Clearing the version makes UpdateDisplay's first branch apply, and CopyControl now
        /// matches only an empty required version.
        /// </summary>
        public void DetachDirectory()
        {
            dspVersion = "";
            versionFunction.PrintForm("", "", "Error: Connection lost", false);
        }

        public string SaveAssembly()
        {
            return dspVersion;
        }

        /// <summary>
        /// The branches are checked in order: no DSP version, no required version, match with
        /// restart pending, match, mismatch. Example: DSP "1.2" against required "1.3" reaches the
        /// last branch, "Automatic update pending". Only that branch passes buttonState true.
        /// </summary>
        private void UpdateDisplay(string currentVersion, string requiredVersion)
        {
            if (dspVersion.Equals(""))
            {
                versionFunction.PrintForm(dspVersion, requiredVersion, "Error: No current version", false);
            }
            else if (requiredVersion.Equals(""))
            {
                versionFunction.PrintForm(dspVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (dspVersion.Equals(requiredVersion) && ConsoleRestartRequired)
            {
                versionFunction.PrintForm(dspVersion, requiredVersion, "Console restart required", false);
            }
            else if (dspVersion.Equals(requiredVersion) && !ConsoleRestartRequired)
            {
                versionFunction.PrintForm(dspVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                versionFunction.PrintForm(dspVersion, requiredVersion, "Automatic update pending", true);
            }
        }

        public void ReduceOptions(string currentVersion, DspHardwareVariant hardwareVariant)
        {
            // The field is stored before the comparison, because UpdateDisplay reads dspVersion,
            // not its argument.
            dspVersion = currentVersion;
            var requiredVersion = SelectAddin(hardwareVariant);
            UpdateDisplay(currentVersion, requiredVersion);
        }

        public void DisconnectPackage(DspHardwareVariant hardwareVariant)
        {
            // The flag is set before the refresh, so a matching version now shows "Console restart
            // required" instead of "Up to date".
            ConsoleRestartRequired = true;
            UpdateDisplay(dspVersion, SelectAddin(hardwareVariant));
        }

        public string SelectAddin(DspHardwareVariant hardwareVariant)
        {
            // An unknown variant is logged and yields an empty required version, which
            // UpdateDisplay shows as a missing update file.
            if (appFiles.ContainsKey(hardwareVariant))
            {
                return appFiles[hardwareVariant].Version;
            }

            trace.TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", hardwareVariant);
            return string.Empty;
        }

        public bool CopyControl(DspHardwareVariant hardwareVariant)
        {
            var requiredVersion = SelectAddin(hardwareVariant);
            // This is an exact ordinal comparison, so an empty DSP version also equals an empty
            // required version and returns true.
            return dspVersion.Equals(requiredVersion);
        }

        /// <summary>
        /// Returns an empty string when neither update-file flag is set, when the marker is missing,
        /// or when no space follows the version within the 16 bytes after the
        /// marker.
        /// </summary>
        private static string ReadVersion(string fullFileName)
        {
            // When neither process flag is set, no file is opened and every variant's version is
            // empty.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles || PRIRORA.TempestUtils.ProcessUtil.ConnectToDsp)
            {
                // An unreadable file gives null. FindMarker treats null as an invalid search and
                // returns -1, so the result is empty.
                var bytes = ReadFile(fullFileName);
                var pos = FindMarker(bytes, ToAsciiBytes(VersionMarker));
                // A position of -1 means the marker was not found, so no version is read.
                if (pos < 0)
                {
                    return "";
                }

                // Reads a window of up to 16 bytes after the marker, shortened when the marker
                // sits closer than 16 bytes to the end of the file.
                var trimmed = System.Text.Encoding.ASCII.GetString(bytes, pos + VersionMarker.Length, Math.Min(16, bytes.Length - (pos + VersionMarker.Length)));
                // Example: if the bytes after the marker are "3.10.2 build", the first space is at
                // index 6 and "3.10.2" is returned. A window that starts with a space gives index
                // 0 and an empty result.
                var t = trimmed.IndexOf(' ');
                if (t <= 0)
                {
                    return "";
                }
                trimmed = trimmed.Substring(0, t);
                return trimmed;
            }

            return "";
        }

        private static byte[] ToAsciiBytes(string value)
        {
            return System.Text.Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// True whenever no match is possible, so FindMarker can skip the scan.
        /// </summary>
        private static bool IsInvalidSearch(byte[] buffer, byte[] marker)
        {
            return buffer == null
                || marker == null
                || buffer.Length == 0
                || marker.Length == 0
                || marker.Length > buffer.Length;
        }

        private static bool MatchesAt(byte[] buffer, int offset, byte[] marker)
        {
            // NB.: Marker must not run past the end of the buffer when it starts at the given offset.
            if (marker.Length > buffer.Length - offset)
            {
                return false;
            }

            for (var i = 0; i < marker.Length; i++)
            {
                if (buffer[offset + i] != marker[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans every start offset in turn and returns the first match. MatchesAt rejects offsets
        /// where the marker would run past the end.
        /// </summary>
        private static int FindMarker(byte[] buffer, byte[] marker)
        {
            if (IsInvalidSearch(buffer, marker))
            {
                return -1;
            }

            for (var i = 0; i < buffer.Length; i++)
            {
                if (MatchesAt(buffer, i, marker))
                {
                    return i;
                }
            }

            return -1;
        }

        public void UncheckProject(DspHardwareVariant hardwareVariant)
        {
            // An unknown variant is only logged; nothing is sent to the DSP.
            if (appFiles.ContainsKey(hardwareVariant))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Updating dsp code: current version=" + dspVersion + ", required version=" + appFiles[hardwareVariant].Version);
                SendFile(appFiles[hardwareVariant].FullPath, AppFileName);
                return;
            }
            trace.TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", hardwareVariant);
        }

        public void NavigateMemory()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            SendFile(monitorFilePath, MonitorFileName);
        }

        /// <summary>
        /// This read only probes whether the source can be read; WriteFile reads the file again.
        /// Because the probe comes first, the DSP's existing file is not deleted when the source
        /// cannot be read. Otherwise the order is always delete, write, make boot.
        /// </summary>
        private void SendFile(string SrcFilePath, string DestFileName)
        {
            if (ReadFile(SrcFilePath) == null)
            {
                return;
            }
            DeleteFile(DestFileName);
            WriteFile(SrcFilePath, DestFileName);
            MakeBoot(DestFileName);
        }

        private static byte[] ReadFile(string fileName)
        {
            try
            {
                return File.ReadAllBytes(fileName);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadFile: file '{0}' failed with '{1}'", fileName, e.Message);
            }
            return null;
        }

        private void WriteFile(string srcFile, string destFileName)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFile + ", destFileName=" + destFileName);
            // Each write message carries at most 1 MiB of file data, with 1024 spare bytes for the
            // name and length fields. Example: a 2,621,440-byte file is sent as 1,048,576 +
            // 1,048,576 + 524,288 bytes in three messages. An empty file sends no write message,
            // though delete and make boot are still sent.
            const int UDP_MESSAGE_LEN = 1048576;
            const int OPCODE_WRITE_FILE = 20;
            var data = ReadFile(srcFile);
            // When the source file is unreadable nothing is written; SendFile checks this first
            // and then sends no delete or make boot.
            var totalLen = data != null ? data.Length : 0;
            var offset = 0;
            while (totalLen > 0)
            {
                var localTxMessage = TxMessage.Allocate(OPCODE_WRITE_FILE, UDP_MESSAGE_LEN + 1024);
                // Every fragment repeats the destination name and its own length, and fragments
                // are sent in file order.
                localTxMessage.AddString(destFileName);
                int fragmentLen;
                if (totalLen < UDP_MESSAGE_LEN)
                {
                    fragmentLen = totalLen;
                }
                else
                {
                    fragmentLen = UDP_MESSAGE_LEN;
                }
                localTxMessage.AddInt(fragmentLen);
                localTxMessage.AddBytes(data, offset, fragmentLen);
                offset += fragmentLen;
                totalLen -= fragmentLen;
                connection.SendMessage(localTxMessage, true);
            }
        }

        private void DeleteFile(string fileName)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
            const int OPCODE_DELETE_FILE = 22;
            var localTxMessage = TxMessage.Allocate(OPCODE_DELETE_FILE, 128);
            localTxMessage.AddString(fileName);
            connection.SendMessage(localTxMessage, true);
        }

        private void MakeBoot(string fileName)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
            const int OPCODE_MAKE_BOOT = 21;
            var localTxMessage = TxMessage.Allocate(OPCODE_MAKE_BOOT, 128);
            localTxMessage.AddString(fileName);
            connection.SendMessage(localTxMessage, true);
        }

        private struct AppFileInfo
        {
            private string fullPath;
            private string version;

            public string FullPath { get { return fullPath; } set { fullPath = value; } }
            public string Version { get { return version; } set { version = value; } }
        }

        /// <summary>
        /// Display function for the DSP version, named after the connection's redundancy rank. Each
        /// PrintForm call sends a one-entry version list labelled with the connection's display
        /// name.
        /// </summary>
        internal sealed class Assembly : AssignerFunction
        {
            private readonly Connection connection;

            public Assembly(Connection deviceConnection)
                : base(deviceConnection.DspRedundancyRank + "DspSoftwareVersionData", AssignerRegularity.ProgressPopup, 0, 0, DisplayAs.DspSoftwareVersion, null, InputValidity.Button, OutputValidity.Dependent, DisplayUnits.None)
            {
                connection = deviceConnection;
            }
            public void PrintForm(string currentVersion, string requiredVersion, string statusDescription, bool buttonState)
            {
                var data = new VersionData[1];
                data[0] = new VersionData(connection.DisplayName + " Software", currentVersion, requiredVersion, statusDescription, false, "Update");
                var args = new VersionListValueEventArgs(data);
                SendToDisplays(args);
            }

            /// <summary>
            /// Input is empty, so button presses on this display have no effect here.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
