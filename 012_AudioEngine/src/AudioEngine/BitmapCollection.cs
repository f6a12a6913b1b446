/*
 * Tracks which software version a DSP connection runs against the version embedded in a locally
 * held update file for each hardware variant, reports that comparison to displays through a nested
 * assigner, and pushes update files to the DSP. The constructor reads each app file's version once
 * and posts a not-connected status; ViewPartition records the version the DSP reports and
 * publishes one of four statuses, and RebuildControl clears it again. OpenWindow and CloneStub
 * transfer a file by sending a delete command, then the contents in chunks, then a make-boot
 * command, all over the same connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    // Dsp software update manager
    internal class BitmapCollection
    {
        // Path to dsp monitor sw update file
        private readonly string monitorFilePath;

        // App sw files
        private readonly Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, AppFileInfo> appFiles =
            new Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, AppFileInfo>();

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("DspSoftwareUpdater", System.Diagnostics.SourceLevels.Information);

        private const string AppFileName = "app.rtb";
        private const string MonitorFileName = "mon.rtb";
        /// <summary>
        /// Text searched for in an update file's bytes; the version string starts immediately after
        /// it.
        /// </summary>
        private const string VersionMarker = "This is the software version ";

        // Largest chunk of file data sent in one message
        private const int SendFileMax = 1048576;
        /// <summary>
        /// Exceeds SendFileMax by 1024 bytes, leaving room for the destination name and chunk
        /// length written ahead of each chunk.
        /// </summary>
        private const int SendFileMessageSize = 1049600;
        private const int CommandMessageSize = 128;

        /// <summary>
        /// Used both to build the assigner and to send every delete, data and make-boot message.
        /// </summary>
        private readonly Connection connection;

        // Assigner to display version data
        private readonly PathManager versionAssigner;

        // Current app version
        private string currentVersion = "";

        /// <summary>
        /// Value type held per hardware variant: the absolute path of its app file and the version
        /// read from that file when the collection was built.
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

        /// <summary>
        /// Display-side assigner whose name is prefixed with the connection's redundancy rank, so
        /// each DSP connection publishes under its own name.
        /// </summary>
        internal sealed class PathManager : AssignerFunction
        {
            private readonly Connection connection;

            // Constructor
            public PathManager(Connection connection)
                : base(connection.DspRedundancyRank + "DspSoftwareVersionData", AssignerRegularity.read, 0, 0,
                    DisplayAs.buttonWithLed, null, InputValidity.receives, OutputValidity.sends, DisplayUnits.normal,
                    LedColourType.ripple, true)
            {
                this.connection = connection;
            }

            // Build data block and send to display
            // Data includes dsp name, version number and status
            public void BatchBuildMethodAndJoinDirectory(string version, string requiredVersion, string status,
                bool updatePending)
            {
                // Always a single entry, labelled with the connection's display name plus "
                // Software".
                VersionListValueEventArgs args = new VersionListValueEventArgs(new[]
                {
                    new VersionData(connection.DisplayName + " Software", version, requiredVersion, status, false, 0,
                        0, 0)
                });
                SendToDisplays(args);
            }

            /// <summary>
            /// Values arriving from displays are ignored; the assigner only sends.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // does nothing
            }
        }

        // Constructor
        public BitmapCollection(Connection connection, string monitorFile,
            Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, string> appFileNames)
        {
            this.connection = connection;

            // store path to dsp monitor update file
            monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFile);

            // store info for each app sw file
            foreach (var version in appFileNames)
            {
                // Relative file names resolve against the executable's directory, as the monitor
                // path does.
                var path = Path.Combine(ProcessUtil.ExecutableDirectory, version.Value);
                // Versions are read here, once, so later changes to a file on disk are not seen by
                // this instance; an unreadable file stores an empty version.
                appFiles.Add(version.Key,
                    new AppFileInfo {FullPath = path, Version = ReadVersionFromFile(path)});
            }

            // create assigner to display Dsp sw version data
            versionAssigner = new PathManager(this.connection);

            // Set initial dsp version data (incomplete because connection lost to dsp)
            versionAssigner.BatchBuildMethodAndJoinDirectory("", "", "Error: Not connected", false);
        }

        //--------------------------------------

        public void RebuildControl()
        {
            // reset current version data
            currentVersion = "";
            // Clearing the version means DisableRegistry returns empty and CheckAddin compares
            // against empty until ViewPartition is called again.
            versionAssigner.BatchBuildMethodAndJoinDirectory("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Returns the last version passed to ViewPartition, or empty before that and after
        /// RebuildControl.
        /// </summary>
        public string DisableRegistry()
        {
            // return current version
            return currentVersion;
        }

        public void ViewPartition(string version, ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            currentVersion = version; // Store current app version
            // The pending flag is passed as true only in the final branch; every other branch
            // passes its negation.
            const bool updatePending = true;

            var requiredVersion = FindCommand(variant); // Get required sw version

            // Checked in order, so an empty current version wins over a missing file: current ""
            // with required "1.2" reports no current version, "1.2" with required "" reports a
            // missing file, and "1.2" against "1.3" reports an update pending.
            if (currentVersion.Equals(""))
                versionAssigner.BatchBuildMethodAndJoinDirectory(currentVersion, requiredVersion, "Error: No current version",
                    !updatePending);
            else if (requiredVersion.Equals(""))
                versionAssigner.BatchBuildMethodAndJoinDirectory(currentVersion, requiredVersion, "Error: Missing update file",
                    !updatePending);
            else if (currentVersion.Equals(requiredVersion))
                versionAssigner.BatchBuildMethodAndJoinDirectory(currentVersion, requiredVersion, "Up to date", !updatePending);
            else
                versionAssigner.BatchBuildMethodAndJoinDirectory(currentVersion, requiredVersion, "Automatic update pending", updatePending);
        }

        /// <summary>
        /// Looks up the version read from the variant's app file; an unknown variant is logged and
        /// gives an empty string, which ViewPartition reports as a missing update file.
        /// </summary>
        public string FindCommand(ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            if (appFiles.ContainsKey(variant))
                return appFiles[variant].Version;

            Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                "Required version is not known for DspHardwareVariant {0}", variant);
            return string.Empty;
        }

        public bool CheckAddin(ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            var requiredVersion = FindCommand(variant);
            // Ordinal string equality; if the variant is unknown and no current version is stored,
            // both sides are empty and this returns true.
            return currentVersion.Equals(requiredVersion);
        }

        /// <summary>
        /// Returns empty when neither process flag is set, the file cannot be read, the marker is
        /// absent or sits at offset zero, or no space follows within 16 characters.
        /// </summary>
        private static string ReadVersionFromFile(string filePath)
        {
            if (ProcessUtil.AccessUpdateFiles || ProcessUtil.ConnectToDsp)
            {
                // Get version from file bin
                var contents = ReadFile(filePath);

                // A null array from a failed read makes IndexOf return -1, so no separate null
                // check is needed.
                var markerIndex = IndexOf(contents,
                    ToAsciiBytes(VersionMarker));
                if (markerIndex <= 0)
                    return "";

                // Takes a fixed 16-byte window after the marker; the version is whatever precedes
                // the first space, e.g. the marker followed by "2.4.1 build" yields "2.4.1".
                var version = System.Text.Encoding.ASCII.GetString(contents, markerIndex + VersionMarker.Length, 16);
                var spaceIndex = version.IndexOf(' ');
                // A leading space or no space anywhere in the 16 characters both give an empty
                // version.
                if (spaceIndex <= 0)
                    return "";

                version = version.Substring(0, spaceIndex);
                return version;
            }

            return "";
        }

        private static byte[] ToAsciiBytes(string text)
        {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Guards IndexOf: null or empty inputs, or a pattern longer than the data, can never
        /// match.
        /// </summary>
        private static bool IsInvalidSearch(byte[] data, byte[] pattern)
        {
            return (data == null) || (pattern == null) || (data.Length == 0)
                   || (pattern.Length == 0) || (pattern.Length > data.Length);
        }

        private static bool MatchesAt(byte[] data, int position, byte[] pattern)
        {
            // Stops a comparison near the end of the data from reading past the array.
            if (pattern.Length > data.Length - position) return false;

            for (var i = 0; i < pattern.Length; i++)
                if (data[position + i] != pattern[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Plain left-to-right scan returning the first match position, or -1; cost grows with data
        /// length times pattern length.
        /// </summary>
        private static int IndexOf(byte[] data, byte[] pattern)
        {
            if (IsInvalidSearch(data, pattern)) return -1;

            for (var i = 0; i < data.Length; i++)
                if (MatchesAt(data, i, pattern))
                    return i;

            return -1;
        }

        /// <summary>
        /// Only known variants are updated; the file always lands on the DSP under the fixed app
        /// file name, whatever its local name.
        /// </summary>
        public void OpenWindow(ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            if (appFiles.ContainsKey(variant))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Updating dsp code: current version=" + currentVersion + ", required version="
                    + appFiles[variant].Version);
                UpdateFile(appFiles[variant].FullPath, AppFileName);
            }
            else
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Unknown DSP app file info for hardware variant {0}.", variant);
            }
        }

        /// <summary>
        /// Sends the monitor file under the fixed monitor name; there is no variant lookup here.
        /// </summary>
        public void CloneStub()
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Updating dsp monitor.");
            UpdateFile(monitorFilePath, MonitorFileName);
        }

        /// <summary>
        /// Each step is a separate message on the same connection, sent in this order so make-boot
        /// comes only after every chunk has been sent.
        /// </summary>
        private void UpdateFile(string srcFilePath, string destFileName)
        {
            DeleteFile(destFileName); // Erase new file if already on flash
            SendFile(srcFilePath, destFileName); // Send new file contents
            MakeBoot(destFileName); // Copy new file into flash
        }

        /// <summary>
        /// Any read exception is logged and turned into null, which SendFile treats as zero bytes
        /// and ReadVersionFromFile as no version.
        /// </summary>
        private static byte[] ReadFile(string filePath)
        {
            try
            {
                return BinaryFileAccess.ReadFileIntoMemory(filePath);
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'",
                    filePath, e.Message);
                return null;
            }
        }

        private void SendFile(string srcFilePath, string destFileName)
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" + destFileName);

            // Read target DSP file
            var contents = ReadFile(srcFilePath);
            // A null array gives zero remaining, so no data messages are sent for an unreadable
            // file.
            var remaining = contents?.Length ?? 0;

            var offset = 0;
            while (remaining > 0) // Send file contents
            {
                // Each message carries the destination name, the chunk length and then the bytes,
                // so the name travels with every chunk.
                var eventArgs = TxMessage.Allocate(20, SendFileMessageSize);

                eventArgs.AddString(destFileName);

                int chunkLength;
                // Example: a 2,500,000-byte file goes as 1,048,576, 1,048,576 and 402,848 bytes; a
                // file of exactly SendFileMax bytes goes in one message.
                if (remaining < SendFileMax)
                    chunkLength = remaining;
                else
                    chunkLength = SendFileMax;
                eventArgs.AddInt(chunkLength); // Number of bytes being sent in this message
                eventArgs.AddBytes(contents, offset, chunkLength);

                // offset and remaining move together, so their sum stays the file length and the
                // loop ends once remaining reaches zero.
                offset += chunkLength;
                remaining -= chunkLength;
                connection.SendMessage(eventArgs, true);
            }
        }

        private void DeleteFile(string fileName)
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "DeleteFile dsp fileName=" + fileName);

            // Delete and make-boot messages carry just the file name in a CommandMessageSize
            // buffer.
            var eventArgs = TxMessage.Allocate(22, CommandMessageSize);

            eventArgs.AddString(fileName);

            connection.SendMessage(eventArgs, true);
        }

        private void MakeBoot(string fileName)
        {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "MakeBoot dsp fileName=" + fileName);

            // Same layout as DeleteFile; only the command number differs.
            var eventArgs = TxMessage.Allocate(21, CommandMessageSize);

            eventArgs.AddString(fileName);

            connection.SendMessage(eventArgs, true);
        }
    }
}
