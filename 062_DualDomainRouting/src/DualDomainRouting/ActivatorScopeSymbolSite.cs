/*
 * Exposes a console command named RESources whose handler prints projected resource usage and then
 * allocated resource usage. Each is read from a reporter passed in at construction and formatted
 * by the shared usage printer.
 */
namespace DualDomainRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DualDomainRouting.Diagnostics;
    using PRIRORA.DualDomainRouting.Reporting;
    using System;

    internal sealed class ActivatorScopeSymbolSite
    {
        private readonly AggregatedProjectedResourcesUsageReporter projectedResourcesUsageReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedResourcesUsageReporter;

        internal ActivatorScopeSymbolSite(AggregatedProjectedResourcesUsageReporter aggregatedProjectedResourcesUsageReporter, AggregatedAllocatedResourcesUsageReporter aggregatedAllocatedResourcesUsageReporter)
        {
            this.projectedResourcesUsageReporter = aggregatedProjectedResourcesUsageReporter;
            this.allocatedResourcesUsageReporter = aggregatedAllocatedResourcesUsageReporter;
        }

        /// <summary>
        /// Each read of this property builds a new command object that binds the argument-less
        /// ShowResources method as its handler.
        /// </summary>
        public CmdBase ChangeMemory => new Cmd("RESources", "Displays projected and allocated usage of DDR resources.", new CmdDelegate(ShowResources));

        /// <summary>
        /// Prints the projected section before the allocated one, each under its own heading. Each
        /// Usage property is read only when the command runs, not when the site is constructed.
        /// </summary>
        private void ShowResources()
        {
            Console.WriteLine("Projected resources:");
            ResourcesUsagePrinter.Print(this.projectedResourcesUsageReporter.Usage);
            Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(this.allocatedResourcesUsageReporter.Usage);
        }
    }
}
