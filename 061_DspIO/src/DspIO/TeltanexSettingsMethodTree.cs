/*
 * A bootstrap component exported through MEF. Its importing constructor receives the router,
 * creates the DSPIO command level and adds that level to the interpreter singleton. It then
 * registers three commands under the level: TERMSLOT, ROUTables and the routing command.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DspIO
{
    /// <summary>
    /// Registers the DSP I/O commands with the command interpreter at server bootstrap.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TeltanexSettingsMethodTree : ServerBootstrapComponent
    {
        /// <summary>
        /// Private, so it is built only through composition; the imported router is passed only to
        /// the routing command.
        /// </summary>
        [ImportingConstructor]
        private TeltanexSettingsMethodTree(DspSignalRouter router)
        {
            CmdLevel dspIoLevel =
                new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");
            Singleton<Interp>.Instance.AddCmd(dspIoLevel);

            // The ROUTables and routing commands share this one registry instance.
            DspIoRegistry registry = DspIoRegistry.Instance;

            ConfigTypeMethodTree terminalSlotsCommand = new ConfigTypeMethodTree();
            dspIoLevel.AddCmd(terminalSlotsCommand.ReduceAddin);

            DomainInvokerMethodTree routablesCommand = new DomainInvokerMethodTree(registry);
            dspIoLevel.AddCmd(routablesCommand.AllocateStore);

            OutlineListMethodTree routingCommand = new OutlineListMethodTree(registry, router);
            dspIoLevel.AddCmd(routingCommand.AllocateStore);
        }
    }
}
