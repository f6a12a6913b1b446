/*
 * A diagnostic console command, FORCEBLacklight, exported as IBlacklightDiagnostic so the
 * bootstrap component adds it to the Blacklight command level. The constructor builds the command,
 * and each argument's help lists its valid values. Execute rejects port numbers outside the
 * Blacklight range. It then reads the device type, falls back to RedundancyRank.None when no rank
 * is given, and traces a description of the request.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;

using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System;

namespace Blacklight.GenericControl
{
    // ReSharper disable once ClassNeverInstantiated.Local
    internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
    {
        private static readonly SeverityTraceSource Source = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);
        /// <summary>
        /// These names are used both when declaring the arguments and when reading them, which
        /// keeps the lookups in Execute matching the declared arguments.
        /// </summary>
        private const string RankArgument = "dspCoreRedundancyRank";
        private const string PortNumberArgument = "portNumber";
        private const string DeviceTypeArgument = "deviceType";

        private readonly BlacklightDeviceDetectionAnnouncer announcer;

        private CmdBase _Cmd;

        [ImportingConstructor]
        public ForceBlacklightDeviceCommand(BlacklightDeviceDetectionAnnouncer announcer)
        {
            this.announcer = announcer;

            Cmd = new Cmd("FORCEBLacklight",
                              "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                              Execute,
                              new MandatoryArgument(PortNumberArgument, "Blacklight port number, any of: " + BlacklightPortNumbers.AsString(false, true, " ")),
                              new MandatoryArgument(DeviceTypeArgument, "Any one of: " + Enum.GetNames(typeof(BlacklightDeviceType)).AsString(false, true, " ")),
                              new OptionalArgument(RankArgument, "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(typeof (RedundancyRank)).AsString(false, true, " "))
                );
        }

        public CmdBase Cmd
        {
            get { return _Cmd; }
            private set { _Cmd = value; }
        }

        /// <summary>
        /// The range starts at the minimum and has Max minus Min plus one entries, so Max itself
        /// is included. For example, Min 1 and Max 5 give ports 1 to 5.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<int> BlacklightPortNumbers {
            get {
                // Recomputed on each access, so the help text and the validation follow the
                // current regularity bounds.
                var minimumPortNumber = AssignerRegularityHelper.Min(AssignerRegularity.Blacklight);
                var numberOfPorts = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) - minimumPortNumber + 1;
                return Enumerable.Range(minimumPortNumber, numberOfPorts);
            }
        }

        private void Execute(UserArgumentValues activeArguments)
        {
            int portNumber;
            activeArguments.GetInt32ValueForArgument(PortNumberArgument, out portNumber);
            // The port check runs before the other arguments are read, so an invalid port stops
            // the command with no trace output.
            if (!BlacklightPortNumbers.Contains(portNumber))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            BlacklightDeviceType deviceType;
            activeArguments.GetEnumValueForArgument(DeviceTypeArgument, out deviceType);
            RedundancyRank dspCoreRank;
            // The rank argument is optional. A false return from the lookup means it was not
            // supplied, and the rank defaults to None.
            if (!activeArguments.GetEnumValueForArgument(RankArgument, out dspCoreRank))
            {
                dspCoreRank = RedundancyRank.None;
            }

            string description = string.Format("BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, dspCoreRank);
            // Traced at Information level, which the source's Information threshold lets through.
            Source.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);
            try {
            } catch (Exception ex) {
               Source.TraceEvent(TraceEventType.Warning, 0, "Failed to force {0}: {1}.", description, ex.Message);
            }
        }
    }
}
