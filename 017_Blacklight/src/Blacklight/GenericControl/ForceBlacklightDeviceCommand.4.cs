/*
 * Defines a diagnostic command that asks to fake a Blacklight device on a connector. The
 * constructor builds the Cmd with ForceDevice as its handler and writes help text from the allowed
 * port range and the enum names. When the command runs, ForceDevice reads the port, the device
 * type and an optional redundancy rank. It rejects ports outside PortNumbers with a console
 * message and otherwise traces an Information event describing the request.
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
    sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
    {
        #region Private Fields

        /// <summary>
        /// These names are used both in the Cmd definition and in the lookups in ForceDevice, so
        /// renaming only one side would break the lookup.
        /// </summary>
        private const string RedundancyRankArgument = "dspCoreRedundancyRank";
        private const string PortNumberArgument = "portNumber";
        private const string DeviceTypeArgument = "deviceType";
        private readonly BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer;

        #endregion //Private Fields

        #region Public Constructors

        public ForceBlacklightDeviceCommand()
        {
            deviceDetectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;
            // The help texts are built once here and show the port range at construction time,
            // while ForceDevice re-reads PortNumbers on every run.
            Cmd = new Cmd("FORCEBLacklight",
                          "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                          ForceDevice,
                          new MandatoryArgument(PortNumberArgument, "Blacklight port number, any of: " + PortNumbers.AsString(false, true, " ")),
                          new MandatoryArgument(DeviceTypeArgument,
                                                "Any one of: " + Enum.GetNames(typeof (BlacklightDeviceType)).AsString(false, true, " ")),
                          new OptionalArgument(RedundancyRankArgument,
                                               "Dsp Core Redundancy Rank, any of: " +
                                               Enum.GetNames(typeof (RedundancyRank)).AsString(false, true, " ")));
        }

        #endregion //Public Constructors

        /// <summary>
        /// SourceLevels.Information lets Information and Warning events through and drops Verbose
        /// ones.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ForceBlacklightDeviceCommand",
                                                                SourceLevels.Information);
        private static readonly PhysicalAddress fakeMacAddress = new PhysicalAddress(new byte[6]);

        #region ICmdContainer Members

        /// <summary>
        /// Set only by the constructor; the bootstrap component reads it to add this command to the
        /// Blacklight command level.
        /// </summary>
        public CmdBase Cmd { get; private set; }

        #endregion //ICmdContainer Members

        /// <summary>
        /// Range(min, max - min + 1) yields max - min + 1 values starting at min, so max itself is
        /// included: min 1 and max 9 give ports 1 to 9.
        /// </summary>
        private static IEnumerable<int> PortNumbers
        {
            get
            {
                int min = AssignerRegularityHelper.Min(AssignerRegularity.Blacklight);
                int count = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) - min + 1;
                return Enumerable.Range(min, count);
            }
        }

        private void ForceDevice(UserArgumentValues arguments)
        {
            int portNumber;
            // The port is a mandatory argument, so failing to read it is treated as an impossible
            // state rather than a user error.
            if (!arguments.GetInt32ValueForArgument(PortNumberArgument, out portNumber))
            {
                PriroraAssert.Assert(false);
            }

            // A number can parse and still fall outside the configured range, such as 0 when ports
            // run from 1 to 9; that case is reported on the console and nothing is traced.
            if (!PortNumbers.Contains(portNumber))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            BlacklightDeviceType deviceType;
            if (!arguments.GetEnumValueForArgument(DeviceTypeArgument, out deviceType))
            {
                PriroraAssert.Assert(false);
            }

            RedundancyRank redundancyRank;
            // The rank is optional, so a missing or unparsable value falls back to None instead of
            // asserting.
            if (!arguments.GetEnumValueForArgument(RedundancyRankArgument, out redundancyRank))
            {
                redundancyRank = RedundancyRank.None;
            }

            // For port 3 with no rank given, the text reads "BL II 3 to <type> on None DSP Core
            // via command line", and both trace events reuse it.
            string description = string.Format("BL II {0} to {1} on {2} DSP Core via command line",
                                        portNumber,
                                        deviceType,
                                        redundancyRank);
            trace.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);
            try
            {
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to force {0}: {1}.", description, exception.Message);
            }
        }
    }
}
