namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Utils;
    using DspHardwareVariant = PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant;

    /// <summary>
    /// This class is responsible for checking the software version on the DSP, and uploading a software update if required.
    /// </summary>
    internal class ToolboxTable
    {
        #region fields
        /// <summary>Contains version information for a specific hardware variant.</summary>
        private struct AppFileInfo
        {
            #region Properties
            /// <summary>Gets or sets location of the update files on PC.</summary>
            public string FullPath { get; set; }

            /// <summary>Gets or sets software version (extracted from update files on PC).</summary>
            public string Version { get; set; }
            #endregion
        }

        #region constants
        /// <summary>Name of DSP application file.</summary>
        private const string AppFileName = "app.rtb";

        /// <summary>Name of DSP monitor file.</summary>
        private const string MonitorFileName = "mon.rtb";

        /// <summary>Character string used to identify the start of the version string in a DSP firmware file.</summary>
        private const string VersionMarker = "This is the software version ";
        #endregion constants

        #region static
        /// <summary>Trace source used for error and verbose diagnostic tracing.</summary>
        private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("DspSoftwareUpdater", true);
        #endregion static

        #region readonly
        /// <summary>Location of the monitor file to send to the DSP.</summary>
        private readonly string monitorFilePath;

        /// <summary>Used to send messages to Dsp.</summary>
        private readonly EditorConverter dsp;

        /// <summary>Used to advertise software version via network.</summary>
        private readonly Emulator versionReporter;

        /// <summary>Contains version information for every supported hardware variant.</summary>
        private readonly Dictionary<DspHardwareVariant, AppFileInfo> appFiles = new Dictionary<DspHardwareVariant, AppFileInfo>();
        #endregion readonly

        #region non-const, non-readonly
        /// <summary>Version of the software in the DSP, or empty string if the DSP version is unknown.</summary>
        private string currentVersion = "";
        #endregion non-const, non-readonly
        #endregion fields

        #region ctor
        /// <summary>
        /// Initialises a new instance of the ToolboxTable class.
        /// </summary>
        /// <param name="dsp">DSP communication.</param>
        /// <param name="monitorFile">Location of monitor file (file to send to DSP).</param>
        /// <param name="appFileNames">Location of application update file (file to send to DSP) for each hardware variant.</param>
        public ToolboxTable(EditorConverter dsp, string monitorFile, Dictionary<DspHardwareVariant, string> appFileNames)
        {
            // Messages for version reporting and file upload all go through this one DSP
            // connection.
            this.dsp = dsp;
            // The monitor and app paths are relative to the executable's folder, not the working
            // directory, so they resolve the same however the process is started.
            this.monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFile);

            // Each variant's required version is read once here. A file replaced later is not seen
            // until a new instance is built.
            foreach (KeyValuePair<DspHardwareVariant, string> e in appFileNames)
            {
                string inputFullPath = Path.Combine(ProcessUtil.ExecutableDirectory, e.Value);
                // Add throws on a duplicate variant key. A file that is unreadable or has no
                // marker gets an empty Version, which later shows as "Missing update file".
                this.appFiles.Add(e.Key, new AppFileInfo { FullPath = inputFullPath, Version = GetFileVersion(inputFullPath) });
            }

            // The reporter exists before any DSP version is known, so the first report says there
            // is no current version.
            versionReporter = new Emulator(this.dsp);
            versionReporter.AttachOutlineAndTestStream();
        }
        #endregion ctor

        #region methods
        /// <summary>
        /// Called when the monitor node lost communication.
        /// </summary>
        public void SplitStore()
        {
            // Clearing the version makes QuoteSymbol false and DisconnectDialog return empty until
            // SortForm runs again.
            currentVersion = "";
            versionReporter.AttachOutlineAndTestStream();
        }

        /// <summary>
        /// Returns the current version of Blacklight software, if known.
        /// </summary>
        /// <returns>
        /// Current version of Blacklight software (if known), otherwise an empty string.
        /// </returns>
        public string DisconnectDialog()
        {
            return currentVersion;
        }

        /// <summary>
        /// Called when the DSP version is known.
        /// </summary>
        /// <param name="version">DSP software version.</param>
        /// <param name="variant">Hardware variant of DSP device.</param>
        public void SortForm(string version, DspHardwareVariant variant)
        {
            // The version is stored before the checks, so an empty value is kept too, and a later
            // QuoteSymbol with an unknown variant compares empty with empty and returns true.
            currentVersion = version;
            string requiredVersion = LoadWindow(variant);

            // provide information to nodes about the firmware version installed.
            if (currentVersion.Equals(""))
            {
                versionReporter.FreeConfigAndTestStream(currentVersion, requiredVersion, "Error: No current version", false);
            }
            else if (requiredVersion.Equals(""))
            {
                versionReporter.FreeConfigAndTestStream(currentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (currentVersion.Equals(requiredVersion))
            {
                versionReporter.FreeConfigAndTestStream(currentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                // This is the only branch that flags an update as required. The flag is passed on,
                // but the Emulator does not put it into the VersionData it sends.
                versionReporter.FreeConfigAndTestStream(currentVersion, requiredVersion, "Automatic update pending", true);
            }
        }

        /// <summary>
        /// Returns required DSP software version for a specified hardware variant.
        /// </summary>
        /// <param name="variant">Hardware variant of DSP device.</param>
        /// <returns>
        /// DSP software version string if available, or empty string if unknown.
        /// </returns>
        public string LoadWindow(DspHardwareVariant variant)
        {
            // An unknown variant gives an empty string and an error trace instead of throwing.
            if (appFiles.ContainsKey(variant))
            {
                return appFiles[variant].Version;
            }

            TraceLog.TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", variant);

            return string.Empty;
        }

        /// <summary>
        /// Returns a value indicating whether or not the DSP software version matches the required version for a specified hardware variant.
        /// </summary>
        /// <param name="variant">Hardware variant of DSP device.</param>
        /// <returns>
        /// True if DSP software version is the same as the required version for specified hardware variant, otherwise false.
        /// </returns>
        public bool QuoteSymbol(DspHardwareVariant variant)
        {
            string requiredVersion = LoadWindow(variant);
            // The comparison is ordinal and exact, so "1.2" and "1.2.0" count as different
            // versions.
            return currentVersion.Equals(requiredVersion);
        }

        /// <summary>
        /// Returns the version of the Blacklight software in a specified DSP app file.
        /// </summary>
        /// <param name="fileName">DSP app file.</param>
        /// <returns>
        /// Version of the Blacklight software in the app file if known, otherwise an empty string.
        /// </returns>
        private static string GetFileVersion(string fileName)
        {
            // When neither flag is set the file is never opened, and every variant reports an
            // empty required version.
            if (ProcessUtil.AccessUpdateFiles || ProcessUtil.ConnectToDsp)
            {
                byte[] fileData = ReadFile(fileName);   // open the input file
                // If ReadFile returns null, IndexOf returns -1, so an unreadable file is handled
                // by the check below.
                int index = IndexOf(fileData, ToBytes(VersionMarker));

                // A marker at offset 0 is accepted; only a negative index means not found.
                if (index < 0)
                {
                    return ""; // can't find the version string
                }

                // Exactly 16 bytes after the marker are taken. GetString throws if fewer than 16
                // bytes remain after the marker. A version plus its terminating space must fit in
                // the 16 bytes, so versions of 16 or more characters are lost.
                string versionText = Encoding.ASCII.GetString(fileData, index + VersionMarker.Length, 16);
                int firstSpaceIndex = versionText.IndexOf(' ');
                // A space at position 0, or no space at all, gives an empty version.
                if (firstSpaceIndex <= 0)
                {
                    return ""; // can't find the space terminating the version string
                }

                versionText = versionText.Substring(0, firstSpaceIndex);    // crop at first space, as no space is permitted in version string.

                return versionText;
            }

            return "";
        }

        /// <summary>
        /// Returns the byte equivalents of the characters of the specified string.
        /// </summary>
        /// <param name="text">Character string.</param>
        /// <returns>
        /// Byte [ ] equivalent of character string, or an empty array if none.
        /// </returns>
        private static byte[] ToBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Returns a value indicating whether or not specified search terms are invalid.
        /// </summary>
        /// <param name="data">Data to be searched.</param>
        /// <param name="find">Data to search for.</param>
        /// <returns>
        /// True if either specified byte [ ] arguments are null or empty, or the size of the “to find” data is greater than the to search data, otherwise false.
        /// </returns>
        private static bool IsInvalidSearch(byte[] data, byte[] find)
        {
            // Null or empty input, or a pattern longer than the data, gives "not found" without a
            // scan.
            return data == null || find == null || data.Length == 0 || find.Length == 0 || find.Length > data.Length;
        }

        /// <summary>
        /// Returns whether a specified sub [ ] is in the specified array argument, starting at a specified index.
        /// </summary>
        /// <param name="data">Array to be searched.</param>
        /// <param name="start">Index offset.</param>
        /// <param name="find">Data to find.</param>
        /// <returns>
        /// True if all elements of item from index 0 to (find.Length - 1) in the specified array argument match the to find argument, otherwise false.
        /// </returns>
        private static bool MatchesAt(byte[] data, int start, byte[] find)
        {
            // This bound check keeps the comparison inside the array when the loop in IndexOf
            // tries start positions near the end.
            if (find.Length > (data.Length - start))
            {
                return false;
            }

            for (int i = 0; i < find.Length; i++)
            {
                if (data[start + i] != find[i])
                {
                    return false; // element is not the start of the search data
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the first occurrence of a specified search element in a [ ] array.
        /// </summary>
        /// <param name="data">Array to search.</param>
        /// <param name="find">Element to find.</param>
        /// <returns>
        /// Index of first occurrence of find in the data array, or -1 if none.
        /// </returns>
        private static int IndexOf(byte[] data, byte[] find)
        {
            if (IsInvalidSearch(data, find))
            {
                return -1;
            }

            // for each possible start location in the data, test the whole of the find data to see if it start there.
            for (int i = 0; i < data.Length; i++)
            {
                if (MatchesAt(data, i, find))
                {
                    return i;
                }
            }

            return -1;  // cannot find the required string.
        }

        /// <summary>
        /// Uploads update files to the DSP.
        /// </summary>
        /// <param name="variant">Hardware variant of DSP.</param>
        public void DisposeDirectory(DspHardwareVariant variant)
        {
            // An unknown variant only logs an error. No delete or send is made, so the DSP copy
            // stays as it is.
            if (appFiles.ContainsKey(variant))
            {
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + currentVersion + ", required version=" + appFiles[variant].Version);
                UpdateFile(appFiles[variant].FullPath, AppFileName);
            }
            else
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", variant);
            }
        }

        /// <summary>
        /// Updates the monitor on the DSP.
        /// </summary>
        public void ProcessNetwork()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
            UpdateFile(monitorFilePath, MonitorFileName);
        }

        /// <summary>
        /// Starts dsp software update process.
        /// </summary>
        /// <param name="srcFilePath">Program file on the PC.</param>
        /// <param name="destFileName">Program file name on the DSP.</param>
        private void UpdateFile(string srcFilePath, string destFileName)
        {
            // The steps run delete, then write, then make boot. The chunks are written to the name
            // that was just deleted, and only the complete file is made bootable.
            // A source file that cannot be read leaves the DSP file untouched.
            if (ReadFile(srcFilePath) == null)
            {
                return;
            }

            DeleteFile(destFileName);
            SendFile(srcFilePath, destFileName);
            MakeBoot(destFileName);
        }

        /// <summary>
        /// Returns the bytes contained in a specified file.
        /// </summary>
        /// <param name="fileName">Name of file to read.</param>
        /// <returns>
        /// Contents of file as byte [ ], or null if error.
        /// </returns>
        private static byte[] ReadFile(string fileName)
        {
            try
            {
                return DatabaseTableStubLoader.ConnectWindow(fileName);
            }
            catch (Exception e)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", fileName, e.Message);
                return null;    // return with no data
            }
        }

        /// <summary>
        /// Sends a file to the DSP.
        /// </summary>
        /// <param name="srcFilePath">PC’s file path and file name.</param>
        /// <param name="destFileName">DSP’s file name (no path).</param>
        private void SendFile(string srcFilePath, string destFileName)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" + destFileName);
            byte[] fullDataArray = ReadFile(srcFilePath);
            // A file that cannot be read counts as length 0, so no chunks are sent, and UpdateFile
            // does not start the delete and make boot steps for it.
            int dataLength = fullDataArray != null ? fullDataArray.Length : 0;
            int sourceIndex = 0;

            while (dataLength > 0)
            {
                // The buffer holds one 1 MiB chunk plus 1024 bytes for the null-terminated file
                // name and the length. A name longer than about 1019 characters would overflow the
                // fixed-size stream.
                ConfigQueue writer = ConfigQueue.UnregisterEditor(20, 1024 + (1024 * 1024));
                // Every chunk repeats the destination name, so each message stands alone. Example:
                // 2.5 MiB goes out as chunks of 1 MiB, 1 MiB and 0.5 MiB.
                writer.DisposeDirectory(destFileName);

                int bytesToWrite;

                if (dataLength < (1024 * 1024))
                {
                    bytesToWrite = dataLength;
                }
                else
                {
                    bytesToWrite = 1024 * 1024;
                }

                // The chunk length goes in front of the data so the DSP knows how many bytes
                // follow.
                writer.DisconnectDialog(bytesToWrite);

                writer.ProcessNetwork(fullDataArray, sourceIndex, bytesToWrite);

                sourceIndex += bytesToWrite;
                dataLength -= bytesToWrite;

                // Each chunk is sent with the flag set before the next buffer is built.
                dsp.DeleteToolbox(writer, true);
            }
        }

        /// <summary>
        /// Sends a delete file command for specified file name to the DSP.
        /// </summary>
        /// <param name="fileName">File name of file to delete from DSP.</param>
        private void DeleteFile(string fileName)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
            // 128 bytes holds the name plus its null terminator, so names must be 127 characters
            // or fewer.
            ConfigQueue writer = ConfigQueue.UnregisterEditor(22, 128);
            writer.DisposeDirectory(fileName);
            dsp.DeleteToolbox(writer, true);
        }

        /// <summary>
        /// Sends a make boot file command for specified file name to the DSP.
        /// </summary>
        /// <param name="fileName">File name of file to make bootable on DSP.</param>
        private void MakeBoot(string fileName)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
            // The same 128-byte limit applies to the name as in DeleteFile.
            ConfigQueue writer = ConfigQueue.UnregisterEditor(21, 128);
            writer.DisposeDirectory(fileName);
            dsp.DeleteToolbox(writer, true);
        }
        #endregion methods
        #region Nested type: Emulator

        /// <summary>
        /// This class is used to report current version of Blacklight software, via network messages.
        /// </summary>
        internal sealed class Emulator : AssignerFunction
        {
            #region readonly
            /// <summary>
            /// Root wrapper methods.
            /// </summary>
            private readonly EditorConverter rootWrapper;
            #endregion readonly

            #region ctor
            /// <summary>
            /// Initialises a new instance of the Emulator class.
            /// </summary>
            /// <param name="dsp">Root wrapper methods.</param>
            public Emulator(EditorConverter dsp)
                : base(
                dsp.DspRedundancyRank
                + "DspSoftwareVersionData",
                AssignerRegularity.Absolute,
                0,
                0,
                DisplayAs.Text,
                null,
                InputValidity.NonRamped,
                OutputValidity.Timed,
                DisplayUnits.None,
                LedColourType.None,
                true)
            {
                rootWrapper = dsp;
            }
            #endregion ctor

            #region methods
            /// <summary>
            /// Reports the software update status.
            /// </summary>
            public void AttachOutlineAndTestStream()
            {
                // The starting state has empty versions and the no-version status, shown until the
                // DSP reports.
                FreeConfigAndTestStream("", "", "Error: No current version", false);
            }

            /// <summary>
            /// Reports specified information via network.
            /// </summary>
            /// <param name="currentVersion">Current version of firmware in DSP.</param>
            /// <param name="requiredVersion">Version of firmware stored on network.</param>
            /// <param name="status">Status string.</param>
            /// <param name="updateRequired">True if update required, otherwise false.</param>
            public void FreeConfigAndTestStream(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                // Only one entry is sent, labelled with the device display name. The
                // updateRequired argument is not used in it.
                var data = new VersionListValueEventArgs(new[]
                {
                    new VersionData(rootWrapper.DisplayName + " Software", currentVersion, requiredVersion, status, false),
                });

                // send the data to the input pins that subscribe to it.
                SendToDisplays(data);
            }

            /// <summary>
            /// Called when possible value has to be sent from this group function to another.
            /// </summary>
            /// <param name="value">Value to send.</param>
            protected override void Input(ValueEventArgs value)
            {
            }
            #endregion methods
        }
        #endregion Nested type: Emulator
    }
}
