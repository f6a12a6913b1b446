/*
 * Registers the DDR console commands at server bootstrap. MEF creates one shared instance and
 * supplies the two aggregated resource reporters. The constructor then adds a DualDomainRouting
 * command group to the singleton interpreter and places the Devices and RESources commands inside
 * it.
 */
namespace PRIRORA.DualDomainRouting.Diagnostics
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using UtilsLib;
    using UtilsLib.Platform.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    /// <summary>
    /// Bootstraps the DualDomainRouting.Diagnostics library.
    /// </summary>
    public sealed class Init : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private Init(
            Reporting.AggregatedProjectedResourcesUsageReporter projectedReporter,
            Reporting.AggregatedAllocatedResourcesUsageReporter allocatedReporter)
        {
            var dualDomainGroup = new CmdLevel("DualDomainRouting", "Commands relating to dual-domain routing (DDR).");
            Singleton<Interp>.Instance.AddCmd(dualDomainGroup);

            // The global:: prefix is required because, inside this namespace, DualDomainRouting
            // would resolve to PRIRORA.DualDomainRouting instead of the top-level namespace.
            var devicesCmd = new global::DualDomainRouting.DevicesCommand();
            dualDomainGroup.AddCmd(devicesCmd.Command);

            var resourcesCmd = new global::DualDomainRouting.ResourcesCommand(projectedReporter, allocatedReporter);
            dualDomainGroup.AddCmd(resourcesCmd.Command);
        }
    }
}
