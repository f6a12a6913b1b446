using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// A command line command faking the presence or absence of a Blacklight device on a Blacklight connector.
    /// </summary>
    internal sealed class DriveSettings : IBlacklightDiagnostic
    {
        #region Fields

        private const string RedundancyRankParamName = "dspCoreRedundancyRank";
        private const string PortNumberParamName = "portNumber";

        private const string DeviceTypeParamName = "deviceType";

        private readonly BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer;

        private ToolbarStream cmd;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveSettings" /> class.
        /// </summary>
        /// <param name="announcer">The announcer of detected Blacklight devices.</param>
        [ImportingConstructor]
        public DriveSettings(BlacklightDeviceDetectionAnnouncer announcer)
        {
            deviceDetectionAnnouncer = announcer;

            // This name is what users type at the command line to run the command.
            const string name = "FORCEBLacklight";
            const string description = "Fakes the presence or absence of a " +
                                       "Blacklight device on a Blacklight connector.";

            StoreSet callback = OnForceCommand;

            // The port and device type use one parameter kind and the redundancy rank another; the
            // callback treats only the redundancy rank as possibly absent.
            var parameters = new SolutionLoader[]
                             {
                                 new ComponentCollection(PortNumberParamName, "Blacklight port number, any of: " + ProcessEventArgsStubLoader.DetachBookmark(PortNumbers, false, true, " ")),
                                 new ComponentCollection(DeviceTypeParamName, "Any one of: " + ProcessEventArgsStubLoader.DetachBookmark(Enum.GetNames(typeof(BlacklightDeviceType)), false, true, " ")),
                                 new PathHelper
                                 (
                                     RedundancyRankParamName,
                                     "Dsp Core Redundancy Rank, any of: " + ProcessEventArgsStubLoader.DetachBookmark(Enum.GetNames(typeof(RedundancyRank)), false, true, " ")
                                 )
                             };

            Cmd = new TeltanexScope(name, description, callback, parameters);
        }

        #endregion

        #region Inspectors/Mutators

        /// <summary>
        /// Provides an info node controlling the Blacklight GenericControl library.
        /// </summary>
        public ToolbarStream Cmd { get { return cmd; } private set { cmd = value; } }

        #endregion

        #region Command line callbacks

        /// <summary>
        /// The set containing the possible BL II port numbers.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<int> PortNumbers
        {
            get
            {
                int min = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightPortNumber), max = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPortNumber);
                // Enumerable.Range takes a count, so with min 1 and max 8 the count is 8 and the
                // set is 1 to 8; the maximum itself is included.
                int count = max - min + 1;

                return Enumerable.Range(min, count);
            }
        }

        /// <summary>
        /// Handles the force command.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        private void OnForceCommand(IconDesigner commandLine)
        {
            int portNumber;
            // The return value is ignored, so the port number is checked against the range on the
            // next line instead.
            commandLine.DisconnectDialog(PortNumberParamName, out portNumber);

            //Check the number makes sense
            if (!PortNumbers.Contains(portNumber))
            {
                // An out-of-range port is reported on the console and nothing else happens.
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            BlacklightDeviceType deviceType;
            commandLine.NavigateSolution(DeviceTypeParamName, out deviceType);

            RedundancyRank redundancyRank;

            // When no redundancy rank is given, Primary is used.
            if (!commandLine.NavigateSolution(RedundancyRankParamName, out redundancyRank))
            {
                redundancyRank = RedundancyRank.Primary;
            }

            // For example, port 3, a device type and rank Primary give "BL II 3 to ... on Primary
            // DSP Core via command line".
            string description = string.Format
            (
                "BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, redundancyRank
            );

            // The forced action is recorded in the user action trace as an informational event
            // with id 0.
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);
        }

        #endregion
    }
}
