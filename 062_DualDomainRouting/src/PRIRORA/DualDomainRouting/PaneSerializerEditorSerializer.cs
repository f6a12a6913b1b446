/*
 * Exposes a console command that prints DDR resource usage, projected first and allocated second,
 * each read from its aggregated reporter at the moment the command runs.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
namespace PRIRORA.DualDomainRouting
{
    /// <summary>
    /// Represents dual-domain resource information.
    /// </summary>
    internal sealed class PaneSerializerEditorSerializer
    {
        /// <summary>
        /// Both reporters come from the creator and are kept for the object's lifetime; a null one
        /// fails only when the command runs.
        /// </summary>
        private readonly AggregatedProjectedResourcesUsageReporter projectedUsageReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter;

        internal PaneSerializerEditorSerializer(
            AggregatedProjectedResourcesUsageReporter projectedUsageReporter,
            AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter)
        {
            this.projectedUsageReporter = projectedUsageReporter;
            this.allocatedUsageReporter = allocatedUsageReporter;
        }

        /// <summary>
        /// <c>resources</c>
        /// </summary>
        public CmdBase PublishSelection => new Cmd("RESources", "Displays projected and allocated usage of DDR resources.", this.PrintResourcesUsage);

        /// <summary>
        /// Each heading is written before its printer runs, so the two blocks always appear in this
        /// fixed order.
        /// </summary>
        private void PrintResourcesUsage()
        {
            Console.WriteLine("Projected resources:");
            ResourcesUsagePrinter.Print(this.projectedUsageReporter.Usage);

            Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(this.allocatedUsageReporter.Usage);
        }
    }
}
