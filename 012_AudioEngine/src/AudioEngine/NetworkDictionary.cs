using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using DisplayUnits = PRIRORA.NetworkTypes.DisplayUnits;
using InputValidity = PRIRORA.NetworkTypes.InputValidity;
using OutputValidity = PRIRORA.NetworkTypes.OutputValidity;
using VersionData = PRIRORA.NetworkTypes.VersionData;
using VersionListValueEventArgs = PRIRORA.NetworkTypes.VersionListValueEventArgs;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Class to check if DSP software needs updating, and if so to handle the
    /// overall "put new software onto the DSP XScale" process.
    ///
    /// There an instance of this class for each connection (aka DSP slot). Presently
    /// there is only one DSP slot active (so we never see more than one connection),
    /// but there are two (DSP A and DSP B) available. Since, although rare, it's inevitable
    /// that DSPs will have different error masks, and therefore software versions, we cater
    /// for it here by using a dictionary (indexed by hardware variant) for DSP file info.
    /// </summary>
    internal class NetworkDictionary
    {
        #region Private: Core functionality: tracing ------------------------------

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource Source =
            new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);

        #endregion

        #region Class: DSP file info class -----------------

        /// <summary>
        /// Holds the full path and the version text of the app file for one hardware variant. The
        /// version is read once, in the constructor.
        /// </summary>
        private struct ConditionStack
        {
            private string _fullPath;
            private string _version;

            /// <summary>
            /// Get/set the full path of the currently required DSP software. This filepath identifies
            /// the currently required software, i.e. the software that we want to be running
            /// on the DSP XScale.
            /// </summary>
            public string FullPath
            {
                get { return _fullPath; }
                set { _fullPath = value; }
            }
            /// <summary>
            /// Get/set the version of the currently required DSP software, i.e. the software that
            /// we want to be running on the DSP XScale.
            /// </summary>
            public string Version
            {
                get { return _version; }
                set { _version = value; }
            }
        }

        #endregion

        #region Class: DSP software updater assigner ---------------

        /// <summary>
        /// This class creates an int assigner that publishes the DSP's software version.
        /// It's only function is to publish the DSP's version.
        /// </summary>
        internal sealed class IconScope : AssignerFunction
        {
            private readonly Connection _connection;
            /// <summary>
            /// The assigner name is prefixed with the redundancy rank so that each DSP slot
            /// publishes under its own name.
            /// </summary>
            public IconScope(Connection connection) :
                base((connection.DspRedundancyRank + "DspSoftwareVersionData"),
                    AssignerRegularity.OnChange,  // this both publish and provide
                    0,                                  // min value
                    0,                                  // max value
                    DisplayAs.Dsp,                      // special case for lock
                    null,                               // not a state assigner
                    InputValidity.Valid,                // set if state assigners not given (for filter)
                    OutputValidity.Valid,               // set if state assigners not given (for filter)
                    DisplayUnits.None,                  // display units (default)
                    0,                                  // led colour state 0
                    true                                // enable assigner
                    )
            {
                _connection = connection;
            }

            public void ConnectStubAndDisconnectNetwork
                (string currentVersion, string latestVersion, string details, bool updatePending)
            {
                // Publishes a single VersionData entry. Note that updatePending is accepted but
                // not included in what is sent.
                var netTypes = new VersionListValueEventArgs(new[]
                {
                    new VersionData(_connection.DisplayName + " Software", currentVersion,
                        latestVersion, details,
                        false, 0, 0, 0)
                });
                SendToDisplays(netTypes);
            }
            // ensure software versions cannot be set remotely i.e. read only
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        #endregion

        #region Private: constructor etc: ------------------------

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection">the DSP conneciton that we're checking versions for</param>
        /// <param name="dspBinFilename">the DSP XScale monitor filename</param>
        /// <param name="dspMonBinFilename">the DSP XScale app filenames per hardware variant</param>
        public NetworkDictionary(Connection connection, string dspBinFilename, Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, string> dspMonBinFilename)
        {
            _connection = connection;
            // Both file names are resolved against the executable directory, not the current
            // working directory.
            _updateProgramFilename = Path.Combine(ProcessUtil.ExecutableDirectory, dspBinFilename);
            foreach(var hardwareVariant in dspMonBinFilename)
            {
                var programFilename = Path.Combine(ProcessUtil.ExecutableDirectory, hardwareVariant.Value);
                // Dictionary.Add throws if the same variant appears twice, though the source
                // dictionary already prevents that.
                _monitorProgramFilenames.Add(
                    hardwareVariant.Key,
                    new ConditionStack
                    {
                        FullPath = programFilename,
                        Version = FindCondition(programFilename)
                    }
                );
            }

            _assigner = new IconScope(_connection);
            // Publishes a not-connected state straight away, so displays show something before the
            // DSP first reports.
            _assigner.ConnectStubAndDisconnectNetwork("", "", "Error: Not connected", false);
        }
        #endregion

        #region Public: Core functionality ------------------------------

        /// <summary>
        /// Handler to respond to disconnect of DSP, resetting our internal
        /// state variables related to DSP status.
        /// </summary>
        public void AddMenu()
        {
            // An empty status means not connected, which makes ClosePage return false until a
            // version arrives again.
            _updateStatus = "";
            _assigner.ConnectStubAndDisconnectNetwork("", "", "Error: Connection lost", false);
        }

        /// <summary>
        /// Retrieve raw DSP version info.
        /// </summary>
        /// <returns>current version info</returns>
        public string CloseAspect()
        {
            return _updateStatus;
        }

        /// <summary>
        /// Set the actual version identifier obtained from the DSP software,
        /// and publish whether the DSP needs updating.
        /// </summary>
        /// <param name="currentVersion">the software revision identifier, as passed from the device on connect</param>
        /// <param name="variant">hardware variant</param>
        public void GenerateContext(string currentVersion, ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            _updateStatus = currentVersion;

            // the version of code that the app wants
            string codeWanted = ListBuilder(variant);

            // The branches are checked in order: an empty current version takes priority over a
            // missing update file, so two empty strings never count as up to date.
            if(_updateStatus.Equals(""))
            {
                _assigner.ConnectStubAndDisconnectNetwork(_updateStatus, codeWanted, "Error: No current version", false);
            } else if(codeWanted.Equals(""))
            {
                _assigner.ConnectStubAndDisconnectNetwork(_updateStatus, codeWanted, "Error: Missing update file", false);
            } else if (_updateStatus.Equals(codeWanted))
            {
                _assigner.ConnectStubAndDisconnectNetwork(_updateStatus, codeWanted, "Up to date", false);
            }else
            {
                _assigner.ConnectStubAndDisconnectNetwork(_updateStatus, codeWanted, "Automatic update pending", true);
            }
        }

        /// <summary>
        /// Function to convert hardware variant to version number.
        /// </summary>
        /// <param name="variant">hardware version</param>
        public string ListBuilder(ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            // An unknown variant logs an error and returns an empty string, which GenerateContext
            // treats as a missing update file.
            if(_monitorProgramFilenames.ContainsKey(variant))
            {
                return _monitorProgramFilenames[variant].Version;
            }

            Source.TraceEvent(TraceEventType.Error, 0,
                    "Required version is not known for DspHardwareVariant {0}", variant);
            
            return string.Empty;
        }
        /// <summary>
        /// Returns whether the DSP is running the required version of code
        /// for the given hardware variant.
        /// </summary>
        /// <param name="variant">DSP hardware variant</param>
        /// <returns>true if the required DSP code is currently active</returns>
        public bool ClosePage(ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            // we want the given DSP to have the right version of code
            string wanted = ListBuilder(variant);
            // If both strings are empty this returns true, for example a disconnected DSP with an
            // unknown variant or an unreadable file.
            return _updateStatus.Equals(wanted);
        }

        /// <summary>
        /// Check a file was found and then return its version identifier.
        /// </summary>
        /// <param name="filepath">the path to the DSP file that we want to update replace</param>
        /// <returns>Version identifier</returns>
        private static string FindCondition(string filepath)
        {
            // in updater or update mode?
            if (ProcessUtil.AccessUpdateFiles || ProcessUtil.ConnectToDsp)
            {
                // read entire file into memory
                byte[] fileInMemory = FindDrive(filepath);
                // remote the "This is the software version" text that appears at the start of the file
                int index = BuildActivator(fileInMemory, SaveStore(VersionMarker));
                // A negative index means the marker was not found.
                if (index < 0)
                {
                    return "";
                }

                // skip this text
                string retval = Encoding.ASCII.GetString(fileInMemory, index + VersionMarker.Length, 16);
                // chop the rest of the string off
                int afterSpaceIndex = retval.IndexOf(' ');
                // The version must end with a space inside those 16 bytes and must not be empty;
                // for example, "2.4.1 build..." gives "2.4.1".
                if (afterSpaceIndex <= 0)
                {
                    return "";
                }
                retval = retval.Substring(0, afterSpaceIndex);
                return retval;
            }
            return "";
        }

        private static byte[] SaveStore(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        // return true if parameters will preclude search from working
        private static bool ToggleContext(byte[] dataToSearch, byte[] dataToFind)
        {
            // A search pattern longer than the buffer, or any empty or null input, makes the
            // search return -1.
            return (dataToSearch == null)
                   || (dataToFind == null)
                   || (dataToSearch.Length == 0)
                   || (dataToFind.Length == 0)
                   || (dataToFind.Length > dataToSearch.Length);
         }

        // return true if the buffer contains targetWindow at location start
        private static bool OrderWindow(byte[] buffer, int start, byte[] targetWindow)
        {
            // Keeps the comparison inside the buffer when the window would run past its end.
            if (targetWindow.Length > (buffer.Length - start))
            {
                return false;                   // target window is too large given start position
            }
            for (var loop = 0; loop < targetWindow.Length; loop++)
            {
                if (buffer[start + loop] != targetWindow[loop])
                {
                    return false;
                }
            }
            return true;                        // we've got a match
        }

        // find the first occurrence of targetWindow in buffer
        // returns -1 if not found, or the index within buffer
        private static int BuildActivator(byte[] buffer, byte[] targetWindow)
        {
            if (ToggleContext(buffer, targetWindow))
            {
                return -1;
            }
            // A plain byte-by-byte scan, which is fine for one read per file at startup.
            for (var loop = 0; loop < buffer.Length; loop++)
            {
                if (OrderWindow(buffer, loop, targetWindow))
                {
                    return loop;
                }
            }
            return -1;                          // not found
        }

        /// <summary>
        /// Handle command that tells the app to download new code to the DSP.
        /// </summary>
        /// <param name="variant">hardware variant</param>
        public void ViewCommand(ConsoleHardwareConfiguration.DspHardwareVariant variant)
        {
            // An unknown variant only logs an error; nothing is sent to the DSP.
            if(_monitorProgramFilenames.ContainsKey(variant))
            {
                Source.TraceEvent(TraceEventType.Information, 0,
                                      "Updating dsp code: current version=" + _updateStatus + ", required version=" +
                                      _monitorProgramFilenames[variant].Version);
                // Only the app file for the requested variant is pushed, always under the DSP-side
                // name app.rtb.
                DisconnectEmulator(_monitorProgramFilenames[variant].FullPath, DspAppFileName);
            }
            else
            {
                Source.TraceEvent(TraceEventType.Error, 0,
                                      "Unknown DSP app file info for hardware variant {0}.", variant);
            }
        }

        /// <summary>
        /// Handle command that tells the app to download a new monitor to the DSP.
        /// </summary>
        public void CloseDisk()
        {
            Source.TraceEvent(TraceEventType.Information, 0,
                                  "Updating dsp monitor.");
            DisconnectEmulator(_updateProgramFilename, DspMonitorFileName);
        }

        private void DisconnectEmulator(string srcFilePath, string destFileName)
        {
            // The order matters: the old file is deleted, then the new one is sent, then the DSP
            // boots from it. The sends are made with the true flag and are not checked for
            // success.
            if (FindDrive(srcFilePath) == null)
            {
                return;
            }
            DeleteFile(destFileName);
            SendFile(srcFilePath, destFileName);
            MakeBoot(destFileName);
        }

        /// <summary>
        /// Read file from host hard disk into memory.
        /// </summary>
        /// <param name="filepath">filename</param>
        /// <returns>in memory file image, of null on error</returns>
        private static byte[] FindDrive(string filepath)
        {
            try
            {
                return BinaryFileAccess.ReadFileIntoMemory(filepath);
            }
            catch(Exception ex)
            {
                Source.TraceEvent(TraceEventType.Error, 0,
                                      "ReadFile: file '{0}' failed with '{1}'",
                                      filepath,
                                      ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Send the file to the DSP.
        ///
        /// Note that the file name we must send to the DSP with is path-less.
        /// </summary>
        /// <param name="srcFilePath">source file name to send</param>
        /// <param name="destFileName">dest file name, no path needed</param>
        private void SendFile(string srcFilePath, string destFileName)
        {
            Source.TraceEvent(TraceEventType.Information, 0,
                                  "SendFile dsp srcFilePath=" + srcFilePath +
                                  ", destFileName=" + destFileName);
            // read entire file into memory
            byte[] fileInMemory = FindDrive(srcFilePath);

            // A file that cannot be read sends nothing; DisconnectEmulator then sends no delete
            // and no boot either.
            int bytesLeftToSend = (fileInMemory == null) ? 0 : fileInMemory.Length;
            int accessFilePtr = 0;

            // send the image as blocks
            while(bytesLeftToSend > 0)
            {
                // Each block is 1048576 bytes at most. The 1049600 capacity leaves 1024 bytes for
                // the name and length fields.
                TxMessage msgOpen = TxMessage.Allocate(20, 1049600); // file push message
                msgOpen.AddString(destFileName);
                // For example, a 2.5 MiB file goes out as 1048576, 1048576 and 524288 bytes, each
                // tagged with the same destination name.
                int sage = (bytesLeftToSend < 1048576) ? bytesLeftToSend : 1048576;
                msgOpen.AddInt(sage);
                msgOpen.AddBytes(fileInMemory, accessFilePtr, sage);

                accessFilePtr += sage;
                bytesLeftToSend -= sage;

                _connection.SendMessage(msgOpen, true);
            }
        }

        /// <summary>
        /// Tell DSP to delete given file.
        /// </summary>
        /// <param name="destFileName">name of file to delete</param>
        private void DeleteFile(string destFileName)
        {
            Source.TraceEvent(TraceEventType.Information, 0,
                                  "DeleteFile dsp fileName=" + destFileName);
            TxMessage msgDelete = TxMessage.Allocate(22, 128); // file delete message
            msgDelete.AddString(destFileName);
            _connection.SendMessage(msgDelete, true);
        }

        /// <summary>
        /// Tell DSP to reboot using given file.
        /// </summary>
        /// <param name="destFileName">name of file to open and boot from</param>
        private void MakeBoot(string destFileName)
        {
            Source.TraceEvent(TraceEventType.Information, 0,
                                  "MakeBoot dsp fileName=" + destFileName);
            TxMessage msgWrite = TxMessage.Allocate(21, 128); // make boot message
            msgWrite.AddString(destFileName);
            _connection.SendMessage(msgWrite, true);
        }

        #endregion

        #region Private Fields -------------------------------------

        /// used to indicate whether DSP needs updating (blank string: not connected/no info)
        private string _updateStatus = "";
        /// DSP XScale monitor file path for updating
        private readonly string _updateProgramFilename;

        /// DSP-side name of the app file
        private const string DspAppFileName = "app.rtb";
        /// DSP-side name of the monitor file
        private const string DspMonitorFileName = "mon.rtb";

        /// The constant we look for to find start of DSP version data
        private const string VersionMarker = "This is the software version ";
        /// The DSP XScale app file path for running
        private readonly Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, ConditionStack> _monitorProgramFilenames = new Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, ConditionStack>();

        /// This object manages sending info to the rest of the Kri library
        private readonly IconScope _assigner;
        private readonly Connection _connection;
        #endregion
    }
}
