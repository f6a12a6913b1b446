/*
 * Adds a console diagnostic command that takes a Blacklight port number, a device type and an
 * optional DSP core redundancy rank. It checks the port against the configured Blacklight port
 * range and, on success, writes an Information trace line that names the requested forcing. The
 * help text and the range check both use the same port range property, so they always agree.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    sealed class AddinEventArgs : IBlacklightDiagnostic
    {
        /// <summary>
        /// MEF calls this constructor and supplies the shared announcer. The command object is
        /// built here so the bootstrap can register it through the Cmd property.
        /// </summary>
        [ImportingConstructor]
        public AddinEventArgs(BlacklightDeviceDetectionAnnouncer announcer)
        {
            this.announcer = announcer;

            // Each help string lists its allowed values. These come from the live port range and
            // from the enum names, so adding an enum member updates the help text automatically.
            Cmd =
                new Cmd(
                    "FORCEBLacklight",
                    "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                    ForceDevice,
                    new Argument[]
                    {
                        new MandatoryArgument(
                            ARG_LOCATION, "Blacklight port number, any of: " + EnumerableExtensions.AsString(MinPortToMaxPort, false, true, " ")),

                        new MandatoryArgument(
                            ARG_DEVICE_TYPE, "Any one of: " + EnumerableExtensions.AsString(Enum.GetNames(typeof(BlacklightDeviceType)), false, true, " ")),

                        new OptionalArgument(
                            ARG_DSP_CORE_RANK, "Dsp Core Redundancy Rank, any of: " + EnumerableExtensions.AsString(Enum.GetNames(typeof(RedundancyRank)), false, true, " "))
                });
        }

        public CmdBase Cmd { get; private set; }
        readonly BlacklightDeviceDetectionAnnouncer announcer;
        const string ARG_DSP_CORE_RANK = "dspCoreRedundancyRank";
        const string ARG_LOCATION = "portNumber";
        const string ARG_DEVICE_TYPE = "deviceType";
        /// <summary>
        /// The source level is Information, so the Information event written by ForceDevice passes
        /// the filter.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);

        /// <summary>
        /// Enumerable.Range takes a count, so one is added to offer Max itself: Min 1 and Max 5
        /// give ports 1 to 5.
        /// </summary>
        private static IEnumerable<int> MinPortToMaxPort
        {
            get
            {
                var minPort = AssignerRegularityHelper.Min(AssignerRegularity.Blacklight);
                var maxPort = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight);
                var count = maxPort - minPort + 1;
                return Enumerable.Range(minPort, count);
            }
        }

        private void ForceDevice(UserArgumentValues args)
        {
            var portNumber = 0;
            // A mandatory port argument that cannot be read as an integer is reported through an
            // assertion rather than a console message.
            if (!args.GetInt32ValueForArgument(ARG_LOCATION, out portNumber))
            {
                PriroraAssert.Assert(false);
            }
            // The range is enumerated again for each call. With ports 1 to 5, a value of 0 or 6
            // prints the error and returns without tracing.
            if (!MinPortToMaxPort.Contains(portNumber))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            // None is only the starting value for the ref parse. A successful parse overwrites it.
            var deviceType = BlacklightDeviceType.None;

            if (!args.GetEnumValueForArgument(ARG_DEVICE_TYPE, ref deviceType))
            {
                PriroraAssert.Assert(false);
            }

            RedundancyRank dspCoreRank = default(RedundancyRank);
            // The rank is optional, so if it is missing or unreadable it becomes Unknown instead
            // of failing.
            if (!args.GetEnumValueForArgument(ARG_DSP_CORE_RANK, ref dspCoreRank))
            {
                dspCoreRank = RedundancyRank.Unknown;
            }

            // For example, port 2 with None and no rank gives "BL II 2 to None on Unknown DSP Core
            // via command line".
            var cmdTrace = string.Format("BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, dspCoreRank);
            trace.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", cmdTrace);
        }
    }
}
