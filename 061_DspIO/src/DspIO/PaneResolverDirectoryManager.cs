/*
 * Installs a DSPIO command level into the command interpreter when it is composed as an exported
 * bootstrap component. The importing constructor receives the DspSignalRouter, creates the level
 * and adds it to the Interp singleton. It then adds the terminal-slot, routables and routing
 * commands to that level.
 */
namespace DspIO
{
    #region Using Directives

    using PRIRORA.DspIO;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform;
    using PRIRORA.UtilsLib.Platform.Composition;
    using ImportingConstructorAttribute = System.ComponentModel.Composition.ImportingConstructorAttribute;
    using ExportAttribute = System.ComponentModel.Composition.ExportAttribute;
    using CmdLevel = PRIRORA.CmdInterp.CmdLevel;
    using Interp = PRIRORA.CmdInterp.Interp;

    #endregion

    /// <summary>
    /// Installs the "DSPIO" command level into the command interpreter on startup.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PaneResolverDirectoryManager : ServerBootstrapComponent
    {
        /// <summary>
        /// Importing constructor (discovered by the MEF composition system).
        /// </summary>
        [ImportingConstructor]
        private PaneResolverDirectoryManager(DspSignalRouter router)
        {
            // The level is registered with the interpreter before its commands are added.
            CmdLevel level = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");
            Singleton<Interp>.Instance.AddCmd(level);

            // One registry instance is shared by the routables and routing commands.
            DspIoRegistry registry = DspIoRegistry.Instance;

            MenuItemLayoutDirectoryManager terminalSlotsCommand = new MenuItemLayoutDirectoryManager();
            level.AddCmd(terminalSlotsCommand.ViewPlugin);

            ConnectionTokenDirectoryManager routablesCommand = new ConnectionTokenDirectoryManager(registry);
            level.AddCmd(routablesCommand.RemoveTeltanex);

            // Only the routing command also receives the router injected into this constructor.
            TreeNodeOptionsDirectoryManager routingCommand = new TreeNodeOptionsDirectoryManager(registry, router);
            level.AddCmd(routingCommand.RemoveTeltanex);
        }
    }
}
