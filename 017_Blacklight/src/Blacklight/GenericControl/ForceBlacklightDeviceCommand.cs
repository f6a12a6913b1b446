/*
 * Defines a console command that fakes the presence or absence of a Blacklight device on a port,
 * and logs the requested operation. The constructor builds the Cmd, whose help text lists the
 * valid ports and enum names, and binds it to ChangeCmd. When the command runs, ChangeCmd reads
 * the parsed arguments, rejects ports outside the Blacklight range, uses Primary when no rank is
 * given, and logs the operation. Exceptions raised inside its try block are logged as warnings and
 * not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
    {
        /// <summary>
        /// These keys are used both to declare the arguments and to read them back, so each pair
        /// must stay identical.
        /// </summary>
        private const string KeyPortNumber = "portNumber";
        private const string KeyDeviceType = "deviceType";
        private const string KeyParentRedundancyRank = "dspCoreRedundancyRank";

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);
        private static readonly PhysicalAddress fixedPhysicalAddress = new PhysicalAddress(new byte[6]);
        private readonly BlacklightDeviceDetectionAnnouncer BlacklightAnnouncer;

        public ForceBlacklightDeviceCommand()
        {
            this.BlacklightAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;

            this.Cmd = new Cmd
            (
                "FORCEBLacklight", "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                this.ChangeCmd,
                new MandatoryArgument(KeyPortNumber, "Blacklight port number, any of: " + ValidPortNumbers.AsString()),
                new MandatoryArgument(KeyDeviceType, "Any one of: " + Enum.GetNames(typeof(BlacklightDeviceType)).AsString()),
                new OptionalArgument(KeyParentRedundancyRank, "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(typeof(RedundancyRank)).AsString())
            );
        }

        public CmdBase Cmd { get; private set; }

        /// <summary>
        /// Recomputed on every read from the Blacklight minimum and maximum; used for the help text
        /// and for validation.
        /// </summary>
        private static IEnumerable<int> ValidPortNumbers
        {
            get
            {
                var min = AssignerRegularityHelper.Min(AssignerRegularity.Blacklight);
                var count = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) - min + 1;
                // Range takes a start and a count, so one is added to include Max. For example,
                // Min 1 and Max 9 give ports 1 through 9.
                return Enumerable.Range(min, count);
            }
        }

        private void ChangeCmd(UserArgumentValues args)
        {
            int portNumber;

            // A failed read of a mandatory argument triggers an assertion, not a user message.
            if (!args.GetInt32ValueForArgument(KeyPortNumber, out portNumber))
            {
                PriroraAssert.Assert(false);
            }

            // An out-of-range port prints a console message and returns before anything is logged.
            if (!Enumerable.Contains(ValidPortNumbers, portNumber))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            BlacklightDeviceType blacklightDeviceType;

            if (!args.GetEnumValueForArgument<BlacklightDeviceType>(KeyDeviceType, out blacklightDeviceType))
            {
                PriroraAssert.Assert(false);
            }

            RedundancyRank parentRedundancyRank;

            // The rank is optional, so when it is absent or unreadable the code falls back to
            // Primary instead of asserting.
            if (!args.GetEnumValueForArgument<RedundancyRank>(KeyParentRedundancyRank, out parentRedundancyRank))
            {
                parentRedundancyRank = RedundancyRank.Primary;
            }

            // For example, port 3 with rank Primary gives "BL II 3 to <type> on Primary DSP Core
            // via command line".
            var operation = "BL II " + portNumber + " to " + blacklightDeviceType + " on " + parentRedundancyRank + " DSP Core via command line";

            Logger.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", operation);

            try
            {
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so the command returns normally to the
                // console.
                Logger.TraceEvent(TraceEventType.Warning, 0, "Failed to force {0}: {1}.", operation, ex.Message);
            }
        }
    }
}
