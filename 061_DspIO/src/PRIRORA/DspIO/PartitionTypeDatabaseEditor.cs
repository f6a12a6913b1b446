/*
 * Bootstraps the DSPIO console commands as an exported server component. The container builds it
 * with the DspSignalRouter, then the constructor creates the DSPIO command level, registers it
 * with the interpreter singleton, and adds the slot, routables and route commands to it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Bootstrap component registering the DSPIO console commands.
    /// </summary>
    /// 
    /// <seealso cref="ServerBootstrapComponent"/>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PartitionTypeDatabaseEditor : ServerBootstrapComponent
    {
        /// <summary>
        /// The container supplies the router through this private constructor.
        /// </summary>
        [ImportingConstructor]
        private PartitionTypeDatabaseEditor(DspSignalRouter router)
        {
            CmdLevel level = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");
            Singleton<Interp>.Instance.AddCmd(level);
            // The routables and route commands share the same registry instance.
            DspIoRegistry registry = DspIoRegistry.Instance;
            var slotsCommand = new OptionsDesignerDatabaseEditor();
            level.AddCmd(slotsCommand.GenerateStore);
            var routablesCommand = new DeploymentQueueDatabaseEditor(registry);
            level.AddCmd(routablesCommand.DisconnectToolbox);
            var routeCommand = new GroupDictionaryDatabaseEditor(registry, router);
            level.AddCmd(routeCommand.DisconnectToolbox);
        }
    }
}
