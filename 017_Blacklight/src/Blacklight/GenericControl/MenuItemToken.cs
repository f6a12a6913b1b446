/*
 * Defines the FORCEBLacklight console command: the constructor builds it with help text listing
 * the allowed port numbers, device types and redundancy ranks, and the handler reads those
 * arguments back by the same names. The handler rejects ports outside the BlacklightPort range,
 * defaults a missing rank to None, and records the request as an Information user-action trace.
 */
namespace Blacklight.GenericControl
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Cmd = PRIRORA.CmdInterp.Cmd;

    internal sealed class MenuItemToken : IBlacklightDiagnostic
    {
        #region Constants

        /// <summary>
        /// Each constant is used both to declare an argument and to read its value back in the
        /// handler, which is what ties the two together.
        /// </summary>
        private const string DspCoreRedundancyRank = "dspCoreRedundancyRank";
        private const string PortNumber = "portNumber";
        private const string DeviceType = "deviceType";

        #endregion Constants

        #region Fields

        private readonly BlacklightDeviceDetectionAnnouncer _blacklightDeviceDetectionAnnouncer;
        private CmdBase _cmd;

        #endregion Fields

        #region Constructors and Destructors

        [ImportingConstructor]
        public MenuItemToken(BlacklightDeviceDetectionAnnouncer blacklightDeviceDetectionAnnouncer)
        {
            _blacklightDeviceDetectionAnnouncer = blacklightDeviceDetectionAnnouncer;

            // Help text is assembled once here, so the listed port range and enum names reflect
            // the values at construction time.
            Cmd = new Cmd(
                "FORCEBLacklight",
                "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                GenericControlApp_DoForceCmd,
                new MandatoryArgument(PortNumber,
                    "Blacklight port number, any of: " + ValidPortNumbers.AsString(false, true, " ")),
                new MandatoryArgument(DeviceType,
                    "Any one of: " + typeof(BlacklightDeviceType).GetEnumNames().AsString(false, true, " ")),
                new OptionalArgument(DspCoreRedundancyRank,
                    "Dsp Core Redundancy Rank, any of: " + typeof(RedundancyRank).GetEnumNames().AsString(false, true, " ")));
        }

        #endregion Constructors and Destructors

        public CmdBase Cmd
        {
            get
            {
                return _cmd;
            }
            private set
            {
                _cmd = value;
            }
        }

        private static IEnumerable<int> ValidPortNumbers
        {
            get
            {
                // Both bounds are inclusive and are re-read on every access, as the property keeps
                // no cached value.
                int startPortNumber = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightPort);
                int endPortNumber = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort);

                // Enumerable.Range takes a count, not an end, so one is added to include
                // endPortNumber; for example Min 1 and Max 4 give 1, 2, 3, 4.
                int count = endPortNumber - startPortNumber + 1;

                return Enumerable.Range(startPortNumber, count);
            }
        }

        private void GenericControlApp_DoForceCmd(UserArgumentValues arguments)
        {
            int portNumber;

            arguments.GetInt32ValueForArgument(PortNumber, out portNumber);

            // A port outside the range prints a console message and returns before any other
            // argument is read or anything is traced.
            if (!ValidPortNumbers.Contains(portNumber))
            {
                System.Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            BlacklightDeviceType deviceType;

            arguments.GetEnumValueForArgument(DeviceType, out deviceType);

            RedundancyRank redundancyRank;

            // The rank is optional, so a failed read means it was not given and None is used
            // instead.
            if (!arguments.GetEnumValueForArgument(DspCoreRedundancyRank, out redundancyRank))
            {
                redundancyRank = RedundancyRank.None;
            }

            // For example, port 2 with no rank gives "BL II 2 to <device type> on None DSP Core
            // via command line".
            string message = string.Format("BL II {0} to {1} on {2} DSP Core via command line", portNumber, deviceType, redundancyRank);

            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", message);
        }
    }
}
