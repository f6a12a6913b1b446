using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.DualDomainRouting.Diagnostics;

namespace DualDomainRouting
{
    /// <summary>
    /// Exposes a command for printing the projected resources used by configured DDR devices (i.e. in
    /// the event we make a routing change and cause them domain to go over-resourced) as well as the
    /// actual resources used by devices via started DDR routes.
    /// </summary>
    internal sealed class ResourcesUsageCommand
    {
        private readonly AggregatedProjectedResourcesUsageReporter projectedUsageReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter;

        /// <summary>
        /// Both reporters are kept for the command's lifetime and read on every invocation, not
        /// copied.
        /// </summary>
        internal ResourcesUsageCommand(AggregatedProjectedResourcesUsageReporter projectedUsageReporter,
            AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter)
        {
            this.projectedUsageReporter = projectedUsageReporter;
            this.allocatedUsageReporter = allocatedUsageReporter;
        }

        /// <summary>
        /// Gets a command that, on invocation, prints projected and allocated usage of resources
        /// for all configured DDR devices.
        /// </summary>
        /// <value>a command that, on invocation, prints projected and allocated usage of resources
        /// for all configured DDR devices.</value>
        public CmdBase Command =>
            new Cmd(
                "RESources",
                "Displays projected and allocated usage of DDR resources.",
                PrintResources);

        private void PrintResources()
        {
            // Projected usage is printed first, then what started routes actually allocate, so the
            // two can be compared.
            Console.WriteLine("Projected resources:");
            ResourcesUsagePrinter.Print(projectedUsageReporter.Usage);

            Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(allocatedUsageReporter.Usage);
        }
    }
}
