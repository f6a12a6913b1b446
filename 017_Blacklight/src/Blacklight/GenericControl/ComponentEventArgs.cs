namespace Blacklight.GenericControl
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.NetworkInformation;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.Redundancy;

    /// <summary>
    /// Console command that fakes the presence or absence of a Blacklight device.
    /// </summary>
    internal sealed class ComponentEventArgs : IBlacklightDiagnostic
    {
        /// <summary>
        /// Stores the name argument for selecting the redundancy rank on the command line.
        /// </summary>
        private const string RedundancyRankArgumentName = "dspCoreRedundancyRank";

        /// <summary>
        /// Stores the name argument for selecting the port number on the command line.
        /// </summary>
        private const string PortNumberArgumentName = "portNumber";

        /// <summary>
        /// Stores the name argument for selecting the device type on the command line.
        /// </summary>
        private const string DeviceTypeArgumentName = "deviceType";

        /// <summary>
        /// The <see cref="TraceSource"/> to use for logging.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);

        /// <summary>
        /// Stores an invalid adapter descriptor.
        /// </summary>
        private static readonly PhysicalAddress InvalidPhysicalAddress =
            new PhysicalAddress(new byte[6]);

        /// <summary>
        /// Stores the <see cref="BlacklightDeviceDetectionAnnouncer"/> to force.
        /// </summary>
        private readonly BlacklightDeviceDetectionAnnouncer blacklightDeviceDetector;

        /// <summary>
        /// Stores the <see cref="CmdBase"/> instance.
        /// </summary>
        private CmdBase cmd;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentEventArgs"/> class.
        /// </summary>
        public ComponentEventArgs()
        {
            // The shared announcer instance is captured once at construction.
            this.blacklightDeviceDetector = BlacklightDeviceDetectionAnnouncer.Instance;
            // Registered by ActivatorDictionary through the IBlacklightDiagnostic export of Cmd.
            this.Cmd = new Cmd(
                "FORCEBLacklight",
                "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                this.ForceBlacklightDevice,
                new MandatoryArgument(
                    PortNumberArgumentName,
                    "Blacklight port number, any of: "
                    + EnumerableExtensions.AsString(ValidBlacklightPortNumbers, useQuotes: false, oxfordComma: true)),
                new MandatoryArgument(
                    DeviceTypeArgumentName,
                    "Any one of: "
                    + EnumerableExtensions.AsString(
                        Enum.GetNames(typeof(BlacklightDeviceType)),
                        useQuotes: false,
                        oxfordComma: true)),
                new OptionalArgument(
                    RedundancyRankArgumentName,
                    "Dsp Core Redundancy Rank, any of: "
                    + EnumerableExtensions.AsString(
                        Enum.GetNames(typeof(RedundancyRank)),
                        useQuotes: false,
                        oxfordComma: true)));
        }

        /// <see cref="IBlacklightDiagnostic"/>
        public CmdBase Cmd
        {
            get
            {
                return this.cmd;
            }

            private set
            {
                this.cmd = value;
            }
        }

        /// <summary>
        /// Enumerable.Range counts values, so with a Min of 1 and a Max of 4 this yields 1, 2, 3
        /// and 4; the Max value itself is included.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<int> ValidBlacklightPortNumbers
        {
            get
            {
                // The port number range is the Medium regularity range.
                var firstValue = AssignerRegularityHelper.Min(AssignerRegularity.Medium);
                var numberOfValues = AssignerRegularityHelper.Max(AssignerRegularity.Medium) - firstValue + 1;
                return Enumerable.Range(firstValue, numberOfValues);
            }
        }

        /// <see cref="IBlacklightDiagnostic"/>
        private void ForceBlacklightDevice(UserArgumentValues userArgumentValues)
        {
            // A mandatory argument is expected to always parse; failure is treated as an
            // assertion, not a user error.
            if (!userArgumentValues.GetInt32ValueForArgument(PortNumberArgumentName, out int blacklightPortNumber))
            {
                PriroraAssert.Assert(false);
            }

            // The range is recomputed on each check, since the property builds a new sequence
            // every call.
            if (!ValidBlacklightPortNumbers.Contains(blacklightPortNumber))
            {
                Console.WriteLine("Invalid Blacklight port number.");
                return;
            }

            if (!userArgumentValues.GetEnumValueForArgument(
                DeviceTypeArgumentName,
                out BlacklightDeviceType blacklightDeviceType))
            {
                PriroraAssert.Assert(false);
            }

            // The rank is optional; when it is absent or fails to parse it falls back to None.
            if (!userArgumentValues.GetEnumValueForArgument(
                RedundancyRankArgumentName,
                out RedundancyRank dspCoreRedundancyRank))
            {
                dspCoreRedundancyRank = RedundancyRank.None;
            }

            // The description records the port, device type and rank chosen on the command line.
            var description = $"BL II {blacklightPortNumber} to {blacklightDeviceType} on {dspCoreRedundancyRank} DSP Core via command line";

            // The only effect shown is this Information trace; the captured announcer is not
            // called here.
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Forcing {0}", description);
        }
    }
}
