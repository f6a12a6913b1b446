/*
 * Exposes a "TERMSLOT" console command that reports which DSP sources and destinations are
 * assigned to terminal slots. The command's callback and the work behind it come from the shared
 * terminal-slot base class, fed with the DSP source and destination registries.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.DspCardManagement;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.DspIO.Diagnostics
{
    /// <summary>
    /// Exported as ICommand so ConfigProvider imports it and adds its Cmd under the DSPIO level.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class PackageSettings : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>, ICommand
    {
        /// <summary>
        /// Composition calls this private constructor and splits one slot-assignment registry into
        /// its source and destination halves for the base class.
        /// </summary>
        [ImportingConstructor]
        private PackageSettings(NetManager netManager, DspAudioSlotAssignmentRegistry registries)
            : base(netManager, registries.Sources, registries.Dests)
        { }

        /// <summary>
        /// Get the command object encapsulating the delegate to initialize for and invoke when
        /// this component’s input arguments are submitted.
        /// </summary>
        public CmdBase Cmd =>
            new Cmd("TERMSLOT", 
                "Queries assignments of routable DSP I/O to terminal slots.", 
                CmdCallback,
                new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of DSP I/O to terminal slots."),
                new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
    }
}
