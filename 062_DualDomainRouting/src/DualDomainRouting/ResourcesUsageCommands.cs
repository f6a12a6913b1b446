/*
 * Provides the "RESources" console command, which prints projected and then allocated DDR resource
 * usage. The two aggregated reporters are injected through the constructor and are read fresh each
 * time the command runs.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    internal sealed class ResourcesUsageCommands
    {
        private readonly AggregatedProjectedResourcesUsageReporter projectedUsageReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter;
        internal ResourcesUsageCommands(AggregatedProjectedResourcesUsageReporter projectedUsageReporter, AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter)
        {
            this.projectedUsageReporter = projectedUsageReporter;
            this.allocatedUsageReporter = allocatedUsageReporter;
        }

        /// <summary>
        /// Each read builds a new Cmd that takes no arguments.
        /// </summary>
        public CmdBase ResourcesCommand { get { return new Cmd("RESources", "Displays projected and allocated usage of DDR resources.", PrintResourcesUsage); } }

        private void PrintResourcesUsage()
        {
            // Projected usage is printed before allocated usage, each under its own heading.
            System.Console.WriteLine("Projected resources:");
            ResourcesUsagePrinter.Print(this.projectedUsageReporter.Usage);
            System.Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(this.allocatedUsageReporter.Usage);
        }
    }
}
