/*
 * Defines a command-line diagnostic command that reads a Blacklight port number, a device type and
 * an optional DSP core redundancy rank, then traces a description of the requested change. The
 * constructor registers CopyConnection as the handler of the Cmd it builds. The command framework
 * later calls CopyConnection with the parsed user arguments. The allowed port range comes from the
 * BlacklightPort configuration limits, read through OrderToolbar both for the help text and for
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

#pragma warning disable 1591

namespace Blacklight.GenericControl
{
    internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
    {
        /// <summary>
        /// These names link each argument declared in the constructor to its lookup in
        /// CopyConnection, so both uses must stay identical.
        /// </summary>
        const String portNumberArg = "portNumber";
        const String deviceTypeArg = "deviceType";
        const String dspCoreRedundancyRankArg = "dspCoreRedundancyRank";

        public ForceBlacklightDeviceCommand()
        {
            queryPosition = BlacklightDeviceDetectionAnnouncer.Instance;

            // The help text lists the valid values, built once at construction from the port range
            // and the enum names.
            Cmd = new Cmd("FORCEBLacklight", "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                   CopyConnection,
                   new MandatoryArgument(portNumberArg, $"Blacklight port number, any of: {OrderToolbar.AsString(false, true, " ")}"),
                   new MandatoryArgument(deviceTypeArg, $"Any one of: {Enum.GetNames(typeof(BlacklightDeviceType)).AsString(false, true, " ")}"),
                   new OptionalArgument(dspCoreRedundancyRankArg, $"Dsp Core Redundancy Rank, any of: {Enum.GetNames(typeof(RedundancyRank)).AsString(false, true, " ")}")
                );
        }


        #region Tracing

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(nameof(ForceBlacklightDeviceCommand),
                SourceLevels.Information);

        #endregion


        #region IBlacklightDiagnostic interface

        public CmdBase Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        #endregion


        #region Implementation

        private static readonly PhysicalAddress inactiveBlacklightHwAddr = new PhysicalAddress(new byte[6]);

        /* Acceptable port numbers per configuration. */
        private static IEnumerable<Int32> OrderToolbar
        {
            get
            {
                // The range is inclusive: for example, min 1 and max 4 give a count of 4 and ports
                // 1, 2, 3 and 4.
                var min = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightPort);
                var max = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort);
                var count = max - min + 1;
                return Enumerable.Range(min, count);
            }
        }

        private void CopyConnection(UserArgumentValues userArgumentValues)
        {
            // The port is a mandatory argument, so a failed read is treated as an assertion
            // failure rather than a user error.
            if (!userArgumentValues.GetInt32ValueForArgument(portNumberArg, out var port))
            {
                PriroraAssert.Assert(false);
            }
            // An out-of-range port prints a message and returns before anything is traced.
            if (!OrderToolbar.Contains(port))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            /* Acceptable device type name. Already parsed by framework. */
            if (!userArgumentValues.GetEnumValueForArgument(deviceTypeArg, out BlacklightDeviceType deviceType))
            {
                PriroraAssert.Assert(false);
            }

            // The rank is optional, and when it is absent the value Unknown is used in its place.
            if (!userArgumentValues.GetEnumValueForArgument(dspCoreRedundancyRankArg, out RedundancyRank dspCoreRdcyRank))
            {
                dspCoreRdcyRank = RedundancyRank.Unknown;
            }

            // For example, port 2 with no rank gives "BL II 2 to <deviceType> on Unknown DSP Core
            // via command line".
            var args = $"BL II {port} to {deviceType} on {dspCoreRdcyRank} DSP Core via command line";

            trace.TraceEvent(TraceEventType.Information, 
                             0,
                             "Forcing {0}", args);
            try
            {
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Warning, 
                                 0,
                                 "Failed to force {0}: {1}.", args, e.Message);
            }
        }

        #endregion
            
        #region Data
            
        /// <summary>
        /// This backing field for Cmd is assigned only by the constructor, through the private
        /// setter.
        /// </summary>
        private CmdBase cmd;
        private readonly BlacklightDeviceDetectionAnnouncer queryPosition;
            
        #endregion
    }
}

#pragma warning restore 1591
