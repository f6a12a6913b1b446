/*
 * Diagnostic command 'FORCEBLacklight'. It takes a Blacklight port number, a BlacklightDeviceType
 * name and an optional RedundancyRank. ForceDetection reads and checks these arguments, falls back
 * to the Primary rank, builds a description and writes it as an Information trace event. The
 * constructor builds the Cmd with help texts listing the valid port numbers and enum names.
 * BlacklightDiagnosticsBootstrapComponent adds that Cmd to the Blacklight command level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Diagnostic command for forcing the detected device type of Blacklight devices through the command line.
    /// </summary>
    internal sealed class ForceBlacklightDeviceType : IBlacklightDiagnostic
    {
        /// <summary>
        /// These names are used both in the Cmd definition and in the lookups in ForceDetection, so
        /// the two must match.
        /// </summary>
        private const string blacklightPortNumberArgName = "portNumber";
        private const string blacklightDeviceTypeArgName = "deviceType";
        private const string dspCoreRedundancyRankArgName = "dspCoreRedundancyRank";

        /// <summary>
        /// Set once in the constructor and read by the bootstrap component when it registers
        /// diagnostics.
        /// </summary>
        public CmdBase Cmd { get; private set; }

        private static readonly SeverityTraceSource source = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);
        private static readonly PhysicalAddress physicalAddress = new PhysicalAddress(new byte[6]);

        private readonly BlacklightDeviceDetectionAnnouncer m_detectionAnnouncer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForceBlacklightDeviceType"/> class.
        /// </summary>
        public ForceBlacklightDeviceType()
        {
            // Takes BlacklightDeviceDetectionAnnouncer.Instance once, at construction.
            m_detectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;

            // The help texts are built once here, so the port list shows the range as it was at
            // construction time.
            Cmd = new Cmd("FORCEBLacklight",
                          "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                          ForceDetection,
                          new MandatoryArgument(blacklightPortNumberArgName, "Blacklight port number, any of: " + ValidBlacklightPortNumbers.AsString(), new object[] { }),
                          new MandatoryArgument(blacklightDeviceTypeArgName, "Any one of: " + Enum.GetNames(typeof(BlacklightDeviceType)).AsString(), new object[] { }),
                          new OptionalArgument(dspCoreRedundancyRankArgName, "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(typeof(RedundancyRank)).AsString(), new object[] { }));
        }

        /// <summary>
        /// Range(min, Max - min + 1) includes the max value itself; with min 1 and max 4 it gives 1,
        /// 2, 3 and 4.
        /// </summary>
        private static IEnumerable<int> ValidBlacklightPortNumbers
        {
            get
            {
                // The range is recomputed on every access. If Max equals Min - 1, the count is 0
                // and no port is valid; if Max is lower still, the count is negative and
                // Enumerable.Range throws ArgumentOutOfRangeException.
                var min = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightPort);
                var count = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort) - min + 1;
                return Enumerable.Range(min, count);
            }
        }

        /// <summary>
        /// Handles a request to force the detection of a Blacklight device on a Blacklight port.
        /// </summary>
        /// 
        /// <param name="args">The user argument values.</param>
        private void ForceDetection(UserArgumentValues args)
        {
            // The port number is a mandatory argument, so a failed parse is treated as a broken
            // invariant and asserted.
            if (!args.GetInt32ValueForArgument(blacklightPortNumberArgName, out var portNumber))
            {
                PriroraAssert.Assert(false);
            }

            // Checks against the same range shown in the help. For example, with a range of 1 to
            // 4, the value 5 prints the message and returns before the device type is read.
            if (!ValidBlacklightPortNumbers.Contains(portNumber))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            // Same treatment as the port number, since the device type is also mandatory.
            if (!args.GetEnumValueForArgument(blacklightDeviceTypeArgName, out BlacklightDeviceType deviceType))
            {
                PriroraAssert.Assert(false);
            }

            // When the optional rank is absent or fails to parse, Primary is used.
            if (!args.GetEnumValueForArgument(dspCoreRedundancyRankArgName, out RedundancyRank redundancyRank))
            {
                redundancyRank = RedundancyRank.Primary;
            }

            // For example, port 2 with Unknown and no rank gives "BL II 2 to Unknown on Primary
            // DSP Core via command line".
            var description = string.Format("BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, redundancyRank);

            // Traced with event id 0 and a "Forcing" prefix.
            source.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);
        }
    }
}
