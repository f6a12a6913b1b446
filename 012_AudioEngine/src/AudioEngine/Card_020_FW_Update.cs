/*
 * Tracks the 020 card's firmware state, shows it on one display entry and runs a firmware update
 * on a background thread when the user asks for one. NetworkFactory registers ReportStatus with
 * the xmlfile source and passes each reported item, with its index, to the base LockStatus
 * handler, and PackageList only holds SFP readings. OutlineCollection reads the required version
 * of each hardware revision from text files when it is built. ShowDevice then compares the card's
 * reported version with that value and decides whether an update is offered. Input on the display
 * entry calls SortVector, which starts RunUpdate; RunUpdate finds a cable through FindCable and
 * writes the firmware file for the current revision.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using System.Linq;
using PRIRORA.UtilsLib;
using DspIO;

namespace AudioEngine
{
	/// <summary>
	/// Passes busType to the LockStatus base and, once built, feeds every item that the xmlfile
	/// source reports into the base class's ProcessStatusReportedByHardware.
	/// </summary>
	internal sealed class NetworkFactory : LockStatus
	{
		/// <summary>
		/// Create the object
		/// </summary>
		/// <param name="xmlfile">Source of the hardware status reports</param>
		public NetworkFactory(XmlFileFactory xmlfile, int busType)
            : base (busType)
		{
            // Registers ReportStatus as the callback for this source, so reports arrive from then
            // on without further calls.
            xmlfile.ClearPlugin(64, ReportStatus);
		}

        /// <summary>
        /// Reads the item count once from DeployIcon, then calls ToggleMethod once per index, so a
        /// count of zero handles nothing.
        /// </summary>
        private void ReportStatus(IconFactory xmlfile)
        {
            for (int count = xmlfile.DeployIcon(), i = 0; i < count; ++i)
            {
                ProcessStatusReportedByHardware(i, xmlfile.ToggleMethod());
            }
        }
	}

    /// <summary>
    /// SFP status
    /// </summary>
    internal class PackageList
    {
        #region Construction
        public PackageList()
        {
        }
        #endregion

        #region Async Method Return Values
        /// <summary>
        /// Is the module present in a card slot?
        /// </summary>
        public bool SfpPresent { get; set; }

        /// <summary>
        /// SFP RX in uWatts
        /// </summary>
        public float RxPwr { get; set; }

        /// <summary>
        /// SFP TX in uWatts
        /// </summary>
        public float TxPwr { get; set; }

        /// <summary>
        /// SFP temperature in degrees C
        /// </summary>
        public float Temp { get; set; }

        /// <summary>
        /// SFP power supply in mV
        /// </summary>
        public float Vcc { get; set; }
        #endregion
    }

    /// <summary>
    /// Handles firmware updates of the 020 card
    /// </summary>
	public class OutlineCollection
	{
        #region Constants
        /// <summary>
        /// Joined onto the executable directory to locate both the version text files and the
        /// firmware files.
        /// </summary>
        private const string FirmwareFolder = "MadiMaxFirmware";
        /// <summary>
        /// Message class passed with every status bar message that the update sends, whether it
        /// reports progress, success or failure.
        /// </summary>
        private const int FirmwareMessageClass = 15;
        #endregion

        #region Static Members
        static readonly SeverityTraceSource trace = new SeverityTraceSource ( "SoundCardFirmwareUpdater", SourceLevels.Verbose, true, false );
        #endregion

        #region Static Data
        // Names of the firmware and version files for each hardware revision
        static readonly string[] firmwareFiles = new string[2] { "MADIMax.cdf", "MADIMax_5CGXFC9E7F31C8N.cdf" };
        /// <summary>
        /// Indexed by hardware revision, in step with firmwareFiles and requiredDevices, so a
        /// revision's entries sit at the same position in all three.
        /// </summary>
        static readonly string[] versionFiles = new string[2] { "MADIMax_version.txt", "MADIMax_version_5CGXFC9E7F31C8N.txt" };

        // Required cables for updating the two card firmware variants
        static readonly List< List<string[]> > requiredDevices = new List< List<string[]> > 
        {
            // Card 0 cables
            new List< string[] >
            {
                // Each array lists device names that must all appear on the same cable; FindCable
                // accepts a cable that matches any one array of the revision's list.
                new string[] { "EP4CGX75", "5M1270Z/EPM1270" },
                new string[] { "EP4CGX50", "5M1270Z/EPM1270" },
            },

            // Card 1 cables
            new List< string[] >
            {
                new string[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" },
            }
        };
        #endregion

        #region Data Members
        /// <summary>
        /// Holds one required version per revision, and its length sets how many version files
        /// ReadRequiredVersions reads; a 0 means that file could not be read or parsed.
        /// </summary>
        readonly uint[] requiredVersions = new uint[2];
        readonly UpdateListFunction updateList;
        uint currentVersion;
        uint hardwareRevision;
        /// <summary>
        /// Holds 0 when idle and 1 while an update runs, and is changed only through Interlocked so
        /// that two starts can't both succeed.
        /// </summary>
        int updateRunning;
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Reads the required versions before the display entry exists, so ShowDevice has them
        /// ready; until ShowDevice runs, the entry shows "No current version" with no update
        /// offered.
        /// </summary>
        public OutlineCollection()
        {
            CurrentVersion = 0;
            HardwareRevision = 0;

            ReadRequiredVersions();

            updateList = new UpdateListFunction ( this );
            updateList.ShowNoVersion();
        }
		#endregion

		#region Properties
		internal uint CurrentVersion
		{
		    get { return currentVersion; }
            private set { currentVersion = value; }
		}
	    
        internal uint HardwareRevision
		{
			get { return hardwareRevision; }
            private set { hardwareRevision = value; }
		}
		#endregion

		#region Ping Method
        /// <summary>
        /// Stores the reported revision and version, which RunUpdate later reads to choose the
        /// firmware file and cable list, and then shows the matching message on the display.
        /// </summary>
        internal void ShowDevice(uint revision, uint version)
        {
            HardwareRevision = revision;
            CurrentVersion = version;

            // requiredVersions and the firmware tables only have entries for revisions 0 and 1, so
            // any higher revision is reported as an error before it is used as an index.
            if (HardwareRevision > 1)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "020 card hardware revision is too new: " + HardwareRevision);
                updateList.ShowVersion("", "", "Error: Missing update file", false);
                return;
            }

            // A required version of 0 means the version file failed to load, so no comparison is
            // made.
            uint required = requiredVersions[HardwareRevision];
            if (required == 0)
            {
                updateList.ShowVersion("", "", "Error: Missing update file", false);
                return;
            }

			// Versions 0 and 1 are treated as unknown.
			if ( CurrentVersion == 0 || CurrentVersion == 1 ) // version query not supported so not known ?
			{
				trace.TraceEvent( TraceEventType.Error, 0, "020 card firmware current version is missing: " + CurrentVersion );
				updateList.ShowVersion( "", "", "Error: No current version", false );
			}

            string curversion = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            string reqversion = required.ToString(CultureInfo.InvariantCulture);

            // Only an exact match counts as up to date; any other value, older or newer, offers
            // the update. For example, with required 7, a current version of 5 or of 8 both reach
            // the offer below.
            if (CurrentVersion == required)
            {
                updateList.ShowVersion(curversion, reqversion, "Up to date", false);
                return;
            }

            // Passing true sets updateOffered, which is the only way Input can go on to start an
            // update.
            updateList.ShowVersion(curversion, reqversion, "Press and hold button to start update (console power cycle required)", true);
        }
        #endregion

        #region InitForm Method
        /// <summary>
        /// Call this when the user presses the InitForm button
        /// </summary>
        internal void SaveStub()
        {
            // Resets the entry to its startup state, which also clears updateOffered.
            updateList.ShowNoVersion();
        }
		#endregion

		#region Implementation
        /// <summary>
        /// Reads the version numbers for the cdfs from the txt files in MADIMaxFirmware folder.
        /// </summary>
        private void ReadRequiredVersions()
        {
            for (int versionFileIndex = 0; versionFileIndex < requiredVersions.Length; ++versionFileIndex)
            {
                // Builds the path as executable directory, then firmware folder, then the
                // revision's version file.
                string updatefile = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, versionFiles[versionFileIndex]);

                try
                {
                    // The version is taken from the second line. An empty or short file makes
                    // ReadLine return null, and uint.Parse then throws; the catch handles that
                    // along with bad text and missing files.
                    using (StreamReader updateReader = new StreamReader(updatefile))
                    {
                        // Ignore first line
                        updateReader.ReadLine();

                        // Read the version number
                        requiredVersions[versionFileIndex] = uint.Parse(updateReader.ReadLine());
                    }
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", updatefile, e.Message);
                    // Records 0, which ShowDevice reads as "Missing update file" for this
                    // revision.
                    requiredVersions[versionFileIndex] = 0;
                }
            }
        }

        /// <summary>
        /// async.
        /// </summary>
        internal void SortVector()
        {
            // Sets the flag from 0 to 1 in one atomic step; if an update is already running, the
            // call returns without starting a second thread.
            if (Interlocked.CompareExchange(ref updateRunning, 1, 0) != 0)
            {
                return;
            }

			// A background thread, so a running update does not keep the process alive at exit.
			var thread = new Thread ( RunUpdate ) { IsBackground = true, Name = "020 Card Firmware Update" };
            thread.Start();

            Utils.CommandTableAspectToken.ExitXmlFile ( thread );
        }

        /// <summary>
        /// run on another thread so we don't block other actions
        /// </summary>
        private void RunUpdate()
        {
            try
            {
                // Tell the user the update is starting
                StatusBar.VectorEditorAspectToken.UncheckAction ( new MsgEventArgs ( "Starting firmware update of 020 card. This may take several minutes.", FirmwareMessageClass ) );

                // Find the cable to program through
                string filename = FindCable();
                // Uses the revision stored by the last ShowDevice call; the update is offered only
                // after that call has checked the revision's range.
                uint reqVersion = requiredVersions[HardwareRevision];

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Writing new 020 card firmware: " +
                    "revision=" + HardwareRevision +
                    ", current version=" + CurrentVersion +
                    ", required version=" + reqVersion);

                // That's it - just let the UsbBlaster do the work
                if ( IconToken.BatchBuildTemplate ( filename, Path.Combine ( ProcessUtil.ExecutableDirectory, FirmwareFolder, firmwareFiles[HardwareRevision] ) ) )
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent ( TraceEventType.Information, 0, "Update of 020 card firmware finished." );
                    StatusBar.VectorEditorAspectToken.UncheckAction ( new MsgEventArgs ( "Firmware update of 020 card finished.", FirmwareMessageClass ) );
                }
                else
                {
                    trace.TraceEvent ( TraceEventType.Error, 0, "Update of 020 card firmware failed." );
                    StatusBar.VectorEditorAspectToken.UncheckAction ( new ErrorMsgEventArgs ( "Firmware update of 020 card failed.", FirmwareMessageClass ) );
                }
            }
            catch (IconSet e )
            {
                // FindCable throws IconSet, so this path reports a cable problem to the user
                // instead of the general failure text.
                trace.TraceEvent ( TraceEventType.Error, 0, "Update of 020 card firmware failed with: {0}", e.Message );
                StatusBar.VectorEditorAspectToken.UncheckAction ( new ErrorMsgEventArgs ( "Firmware update of 020 card failed. Could not determine correct USB cable.", FirmwareMessageClass ) );
            }
            catch (Exception e)
            {
				trace.TraceEvent( TraceEventType.Error, 0, "Update of 020 card firmware failed with: {0}", e.Message );
                StatusBar.VectorEditorAspectToken.UncheckAction ( new ErrorMsgEventArgs ( "Firmware update of 020 card failed.", FirmwareMessageClass ) );
            }
            finally
            {
                // Runs on every outcome, including exceptions, so a later SortVector can start a
                // new update.
                Interlocked.Exchange(ref updateRunning, 0);
            }
        }

        /// <summary>
        /// Build the correct argument
        /// </summary>
        /// <returns></returns>
        private string FindCable()
        {
            // Next, look through cables to find the correct one
            Dictionary<string, List<string>> cables;
            // Fills a map from cable name to the device names found on that cable; if the read
            // fails, no cable is searched.
            if (!IconToken.PublishClient(out cables))
            {
                throw new IconSet("Could not read USB Blaster info.");
            }

            foreach (KeyValuePair<string, List<string>> cable in cables)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Looking on cable: " + cable.Key);

                // Checks every required device set of the current revision against this cable and
                // returns the first cable, in dictionary order, that satisfies any set.
                foreach (string[] required in requiredDevices[(int)HardwareRevision])
                {
                    // Aggregate with an empty seed puts a space before each name, so the logged
                    // list starts with a space.
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Looking for devices:" + required.Aggregate("", JoinWithSpace));

                    // List Contains compares exact strings, so a name such as the one with
                    // brackets must appear literally. With { "EP4CGX75", "5M1270Z/EPM1270" } and a
                    // cable holding only the second name, found is 1, not 2, and the set is
                    // rejected.
                    int found = required.Count( a => cable.Value.Contains ( a ) );
                    if (found == required.Length)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Found cable: {0}", cable.Key);

                        // All required devices present on this cable
                        return cable.Key;
                    }
                } // foreach
            }

            // Reached when no cable satisfies any required set, and also when the map is empty.
            throw new IconSet("Could not find cable with the required devices.");
        }

        private static string JoinWithSpace(string a, string b)
        {
            return a + " " + b;
        }
		#endregion

		#region Inner Classes
		/// <summary>
		/// The single display entry for the card: it sends version data out and turns user input
		/// into an update request.
		/// </summary>
		private sealed class UpdateListFunction : AssignerFunction
		{
		    private readonly OutlineCollection owner;
		    /// <summary>
		    /// Volatile, so the value written by ShowVersion is seen by Input on whichever thread
		    /// calls it.
		    /// </summary>
		    private volatile bool updateOffered;

		    public UpdateListFunction(OutlineCollection formData)
                : base ( "DspFirmwareUpdateList", AssignerRegularity.Label)
		    {
		        owner = formData;
		    }

            public void ShowNoVersion()
            {
                ShowVersion("", "", "Error: No current version", false);
            }

            public void ShowVersion(string oldVersion, string newVersion, string message, bool showUpdate)
            {
                // Records whether the update is offered before the display is told, so Input
                // follows what was last shown.
                updateOffered = showUpdate;
                // Just reuse what we have - we always just need one module
                SendToDisplays(new VersionListValueEventArgs(new VersionData[1] { new VersionData("020 Card", oldVersion, newVersion, message, showUpdate, 0, 0, 0) }));
            }

            /// <summary>
            /// Input on this function starts an update when one is offered and none is already
            /// running.
            /// </summary>
            protected override void Input(ValueEventArgs v)
			{
				// Input is ignored unless the last shown state offered an update; repeated input
				// while an update runs is stopped by SortVector's flag.
				if (!updateOffered)
				{
					return;
				}
				PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent ( TraceEventType.Information, 0, "User requested 020 card firmware update." );
                owner.SortVector();
			}
		}
		#endregion
	}
}
