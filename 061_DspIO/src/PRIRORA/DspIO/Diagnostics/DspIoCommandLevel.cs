using PRIRORA.DspIO.Diagnostics;

namespace PRIRORA.DspIO.Diagnostics
{
    using PRIRORA.CmdInterp;
    using global::DspIO;
    using UtilsLib;

    /// <summary>
    ///     Command level for the DspIO Namespace.
    /// </summary>
    public class DspIoCommandLevel
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");

        /// <summary>
        ///     Initializes a new instance of the <see cref="DspIoCommandLevel" /> class.
        /// </summary>
        /// <param name="dspSignalRouter">
        ///     The dsp signal router.
        /// </param>
        public DspIoCommandLevel(DspSignalRouter dspSignalRouter)
        {
            // The level is added to the global interpreter before its commands are attached; the
            // commands added below show up through that same level object.
            Singleton<Interp>.Instance.AddCmd(this.CmdLevel);

            // The converters are given the shared registry, not one taken from the router.
            var registry = DspIoRegistry.Instance;

            // Assemble
            this.CmdLevel.AddCmd(new ShowDspTerminalSlotsCommand().TermslotCommand);
            this.CmdLevel.AddCmd(new RoutableDspIOs(registry).CommandInterface);
            this.CmdLevel.AddCmd(new RoutingCommands(registry, dspSignalRouter).DomainRoutesCmd);
        }

        /// <summary>
        ///     Gets the command level.
        /// </summary>
        public CmdLevel CmdLevel
        {
            get
            {
                return this.cmdLevel;
            }
        }
    }
}
