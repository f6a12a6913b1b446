/*
 * Provides a console command that prints DDR resource usage in two sections, projected first and
 * then allocated. The two reporters come in through the constructor and are kept for the command's
 * lifetime. Each run reads their Usage afresh and passes it to ResourcesUsagePrinter.
 */
namespace DualDomainRouting
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DualDomainRouting.Diagnostics;
    using PRIRORA.DualDomainRouting.Reporting;
    using System;

    internal sealed class ResourcesCommand
    {
        private readonly AggregatedProjectedResourcesUsageReporter projectedReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedReporter;

        /// <summary>
        /// The reporters are stored exactly as passed, and PrintResources uses them on every run.
        /// </summary>
        internal ResourcesCommand(
                   AggregatedProjectedResourcesUsageReporter projectedReporter,
                   AggregatedAllocatedResourcesUsageReporter allocatedReporter)
        {
            this.projectedReporter = projectedReporter;
            this.allocatedReporter = allocatedReporter;
        }

        public CmdBase Command
        {
            get { return new Cmd("RESources", "Displays projected and allocated usage of DDR resources.", PrintResources); }
        }

        /// <summary>
        /// The handler takes no arguments, so the command declares no switches.
        /// </summary>
        private void PrintResources()
        {
            Console.WriteLine("Projected resources:");
            ResourcesUsagePrinter.Print(projectedReporter.Usage);

            Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(allocatedReporter.Usage);
        }
    }
}
