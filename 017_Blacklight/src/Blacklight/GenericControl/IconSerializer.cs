namespace Blacklight.GenericControl
{
    extern alias PRIRORACmdInterpreter;
    using System;
    using JetBrains.Annotations;
    using System.ComponentModel.Composition;
    using PRIRORA.UtilsLib;
    using PRIRORACmdInterpreter::PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib.Platform.Composition;
    using PRIRORA.NetworkTypes.Platform.SystemCard;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using System.Linq;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.Severity;
    using System.Diagnostics;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.Blacklight.GenericControl.Diagnostics;
    using PRIRORA.Blacklight;

    /// <summary>
    /// The forcing discovery console command.
    /// </summary>
    internal sealed class ForceBlacklightDeviceCommand : IBlacklightDiagnostic
    {
        /// <summary>
        /// Argument names must match the names used to read arguments in ForceBlacklightAction.
        /// </summary>
        [NotNull]
        private const string DspCoreRedundancyRankLegend = "dspCoreRedundancyRank";

        [NotNull]
        private const string PortNumberLegend = "portNumber";

        [NotNull]
        private const string DeviceTypeLegend = @"deviceType";

        [NotNull]
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ForceBlacklightDeviceCommand", SourceLevels.Information);

        [NotNull]
        private readonly BlacklightDeviceDetectionAnnouncer m_announcer;

        [NotNull]
        private CmdBase m_cmd;

        /// <summary>Initializes a new instance of the <see cref="ForceBlacklightDeviceCommand" /> class.</summary>
        public ForceBlacklightDeviceCommand()
        {
            // Kept for diagnostics, but the command only logs the request; it does not announce
            // anything through the announcer.
            this.m_announcer = BlacklightDeviceDetectionAnnouncer.Instance;

            this.Cmd = new Cmd(
                "FORCEBLacklight",
                "Fakes the presence or absence of a Blacklight device on a Blacklight connector.",
                this.ForceBlacklightAction,
                new MandatoryArgument(PortNumberLegend, "Blacklight port number, any of: " + ValidPortNumbers.AsString()),
                new MandatoryArgument(DeviceTypeLegend, "Any one of: " + Enum.GetNames(typeof(BlacklightDeviceType)).AsString()),
                new OptionalArgument(DspCoreRedundancyRankLegend, "Dsp Core Redundancy Rank, any of: " + Enum.GetNames(typeof(RedundancyRank)).AsString()));
        }

        /// <summary>
        /// Enumerable.Range(min, max - min + 1) includes max itself; with min 1 and max 3 it gives 1,
        /// 2 and 3.
        /// </summary>
        [NotNull]
        private static IEnumerable<int> ValidPortNumbers
        {
            get
            {
                int min = AssignerRegularityHelper.Min(AssignerRegularity.BlacklightPort);
                int count = AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort) - min + 1;
                return Enumerable.Range(min, count);
            }
        }

        /// <summary>Gets the cmd.</summary>
        public CmdBase Cmd
        {
            get => this.m_cmd;

            private set => this.m_cmd = value;
        }

        private void ForceBlacklightAction([NotNull] UserArgumentValues arguments)
        {
            // Mandatory arguments should already be parsed by the interpreter; a failure only
            // asserts and continues with the default port number.
            if (!arguments.GetInt32ValueForArgument(PortNumberLegend, out var portNumber))
            {
                PriroraAssert.Assert(false);
            }

            // Out-of-range ports are reported on the console and go no further.
            if (!ValidPortNumbers.Contains(portNumber))
            {
                Console.WriteLine(@"Invalid Blacklight port number.");
                return;
            }

            if (!arguments.GetEnumValueForArgument(DeviceTypeLegend, out BlacklightDeviceType deviceType))
            {
                PriroraAssert.Assert(false);
            }

            // The rank is optional and defaults to Timing when missing or unreadable.
            if (!arguments.GetEnumValueForArgument(DspCoreRedundancyRankLegend, out RedundancyRank dspCoreRedundancyRank))
            {
                dspCoreRedundancyRank = RedundancyRank.Timing;
            }

            var discription =
                $@"BL II {portNumber} to {deviceType} on {dspCoreRedundancyRank} DSP Core via command line";

            // The whole action ends in this trace entry.
            s_trace.TraceEvent(
                TraceEventType.Information,
                0,
                @"Forcing {0}",
                discription);
        }
    }

    /// <summary>Required for composition in dual peer systems.</summary>
    /// <seealso cref="PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent" />
    [Export(typeof(IServerBootstrapComponent))]
    internal class BlacklightDiagnosticsBootstrapComponent : ServerBootstrapComponent
    {
        /// <summary>Initializes a new instance of the <see cref="BlacklightDiagnosticsBootstrapComponent" /> class.</summary>
        /// <param name="blacklightCmdLevel">The blacklight cmd level.</param>
        /// <param name="blacklightDiagnostics">The blacklight diagnostics.</param>
        [ImportingConstructor]
        private BlacklightDiagnosticsBootstrapComponent(
            [Import] IProvidesBlacklightCmdLevel blacklightCmdLevel,
            [ImportMany] IEnumerable<IBlacklightDiagnostic> blacklightDiagnostics)
        {
            // Every exported IBlacklightDiagnostic is added to one command level at composition
            // time; an empty set adds nothing.
            var cmdLevel = blacklightCmdLevel.CmdLevel;

            foreach (var blacklightDiagnostic in blacklightDiagnostics)
            {
                cmdLevel.AddCmd(blacklightDiagnostic.Cmd);
            }
        }
    }

    /// <summary>Diagnostic REPL commands for the Blacklight domain.</summary>
    internal class BlacklightModesCommand
    {
        /// <summary>Initializes a new instance of the <see cref="BlacklightModesCommand" /> class.</summary>
        /// <param name="parentCmdLevel">The parent cmd level.</param>
        public BlacklightModesCommand([NotNull] CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, @"parentCmdLevel != null");
            // The command is added in the constructor, so creating this object registers it.
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiStModes",
                    "List all entries of enum BlacklightPortMode.",
                    this.ListBlacklightModes));
        }

        private void ListBlacklightModes([NotNull] UserArgumentValues arguments)
        {
            // Errors are printed to the console rather than thrown, so a failed listing does not
            // stop the interpreter.
            try
            {
                AddCommand(arguments);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(@"Encountered an error listing all entries of enum BlacklightPortMode: {0}", e.Message);
            }
        }

        /// <summary>
        /// The arguments are ignored; it only prints the configured modes.
        /// </summary>
        public static void AddCommand([NotNull] UserArgumentValues arguments)
        {
            CheckComponent();
        }

        public static void CheckComponent()
        {
            System.Console.WriteLine(@"BlacklightPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }
    }
}
