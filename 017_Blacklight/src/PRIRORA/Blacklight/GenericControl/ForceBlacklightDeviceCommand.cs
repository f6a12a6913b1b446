/*
 * Defines a diagnostic console command that takes a Blacklight port number, a Blacklight device
 * type and an optional DSP core redundancy rank. It checks the port number against the per-card
 * range and writes a summary of the request to a trace source. The command object is built once in
 * the constructor, with help text listing the valid ports and the enum names. It is exposed
 * through Cmd for whoever imports the IBlacklightDiagnostic export. Arguments are read by name, so
 * the three name constants must match between the argument definitions and the handler.
 */
#region Using directives

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Exported through MEF as an IBlacklightDiagnostic; with no importing constructor, the
    /// parameterless constructor below is the one used to create it.
    /// </summary>
    [Export(typeof(IBlacklightDiagnostic))]
    internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
    {
        #region static fields

        /// <summary>
        /// Shared by all instances; its Information level matches the event type the handler
        /// writes.
        /// </summary>
        private static readonly SeverityTraceSource s_Tracer =
            new SeverityTraceSource(
                "ForceBlacklightDeviceCommand", SourceLevels.Information);

        #endregion static fields

        #region private fields

        /// <summary>
        /// Each name is used twice, once to declare the argument and once to read its value, so a
        /// rename must change both places.
        /// </summary>
        private const String RedundancyRankArgumentName = "dspCoreRedundancyRank";
        private const String PortNumberArgumentName = "portNumber";
        private const String DeviceTypeArgumentName = "deviceType";

        /// <summary>
        ///     blacklight device detection announcer
        /// </summary>
        private readonly BlacklightDeviceDetectionAnnouncer m_BlacklightDeviceDetectionAnnouncer;

        /// <summary>
        ///     backing field for Cmd property
        /// </summary>
        private CmdBase m_Cmd;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ForceBlacklightDeviceCommand"/>
        ///     class.
        /// </summary>
        public ForceBlacklightDeviceCommand()
        {
            m_BlacklightDeviceDetectionAnnouncer =
                BlacklightDeviceDetectionAnnouncer.Instance;

            // Help strings are built here only once, so the listed port range and enum names
            // reflect the values at construction; the rank argument is optional and the other two
            // are mandatory.
            Cmd = new Cmd(
                "FORCEBLacklight",
                "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                ForceBlacklightDevice,
                new Argument[]
                    {
                        new MandatoryArgument(
                            PortNumberArgumentName,
                            "Blacklight port number, any of: " +
                            PortNumberRange.AsString(false, true, " ")
                            ),
                        new MandatoryArgument(
                            DeviceTypeArgumentName,
                            "Any one of: " +
                            Enum.GetNames(typeof(BlacklightDeviceType))
                                .AsString(false, true, " ")
                            ),
                        new OptionalArgument(
                            RedundancyRankArgumentName,
                            "Dsp Core Redundancy Rank, any of: " +
                            Enum.GetNames(typeof (RedundancyRank))
                                .AsString(false, true,  " ")
                        ),
                    });
        }

        #endregion construction

        #region public properties

        /// <summary>
        ///     Gets the command object used from the cmd interpreter.
        /// </summary>
        public CmdBase Cmd
        {
            get
            {
                return m_Cmd;
            }
            private set
            {
                m_Cmd = value;
            }
        }

        #endregion public properties

        #region private properties

        /// <summary>
        ///     Gets the valid port number range.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Int32> PortNumberRange
        {
            // The width is max minus min plus one. For example, min 1 and max 5 gives 1, 2, 3, 4,
            // 5, so max itself is included.
            get
            {
                // Recomputed on every access, so the help text and the check in the handler each
                // query the helper for the per-card limits.
                var rangeMin = AssignerRegularityHelper.Min(AssignerRegularity.PerBlacklightCard);
                var rangeMax = AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard);
                var rangeWidth = rangeMax - rangeMin + 1;

                return Enumerable.Range(rangeMin, rangeWidth);
            }
        }

        #endregion private properties

        #region private methods

        /// <summary>
        ///     method to create blacklight device
        /// </summary>
        /// <param name="arguments">commandline arguments</param>
        private void ForceBlacklightDevice(UserArgumentValues arguments)
        {
            Int32 portNumber;
            // The port number is a mandatory argument, so a failed read is treated as a broken
            // invariant and only asserted.
            if (arguments.GetInt32ValueForArgument(PortNumberArgumentName, out portNumber) == false)
            {
                PriroraAssert.Assert(false);
            }

            // Rejects ports outside the inclusive range; with limits 1 and 5, a port of 6 prints
            // the message and the device type is never read.
            if (PortNumberRange.Contains(portNumber) == false)
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            BlacklightDeviceType deviceType;
            if (arguments.GetEnumValueForArgument(DeviceTypeArgumentName, out deviceType) == false)
            {
                PriroraAssert.Assert(false);
            }

            RedundancyRank redundancyRank;
            // When the optional rank is absent or unreadable, the enum's zero value is used, so
            // the trace still has a rank to print.
            if (arguments.GetEnumValueForArgument(RedundancyRankArgumentName, out redundancyRank) == false)
            {
                redundancyRank = default(RedundancyRank);
            }

            // For port 3 the text starts "BL II 3 to", followed by the device type and the rank as
            // formatted by their enum names.
            var description =
                String.Format(
                    "BL II {0} to {1} on {2} DSP Core via command line",
                    portNumber,
                    deviceType,
                    redundancyRank
                    );

            s_Tracer.TraceEvent(
                TraceEventType.Information,
                0, 
                "Forcing {0}",
                description);
        }

        #endregion private methods
    }
}
