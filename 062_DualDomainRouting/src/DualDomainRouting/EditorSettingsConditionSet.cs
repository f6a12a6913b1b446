using System;

using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    /// <summary>
    /// A holder of important conditions for the dual-domain routing usage reporting command.
    /// </summary>
    internal sealed class EditorSettingsConditionSet
    {
        /// <summary>
        /// The session's projected resources usage information reporter.
        /// </summary>
        private readonly AggregatedProjectedResourcesUsageReporter projectedResourcesReporter;

        /// <summary>
        /// The session's allocated resources usage information reporter.
        /// </summary>
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedResourcesReporter;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorSettingsConditionSet"/> class.
        /// </summary>
        internal EditorSettingsConditionSet(
            AggregatedProjectedResourcesUsageReporter projectedResourcesReporter,
        AggregatedAllocatedResourcesUsageReporter allocatedResourcesReporter)
        {
            this.projectedResourcesReporter = projectedResourcesReporter;
            this.allocatedResourcesReporter = allocatedResourcesReporter;
        }

        /// <summary>
        /// Gets the dual-domain session resources usage reporting command.
        /// </summary>
        public CmdBase DeleteStore
        {
            get
            {
                // A new command instance is created on every read.
                return new Cmd("RESources", "Displays projected and allocated usage of DDR resources.", this.DisplayResourcesUsage);
            }
        }

        /// <summary>
        /// Displays current channels/signals resources usage information.
        /// </summary>
        private void DisplayResourcesUsage()
        {
            Console.WriteLine("Projected resources:");
            // Projected usage is printed before allocated so the two can be compared in order.
            ResourcesUsagePrinter.Print(this.projectedResourcesReporter.Usage);

            Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(this.allocatedResourcesReporter.Usage);
        }
    }
}
