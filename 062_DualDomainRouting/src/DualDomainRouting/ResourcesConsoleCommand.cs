/*
 * Provides the RESources console command. It prints usage from the projected-resources reporter
 * and then from the allocated-resources reporter, each under its own heading.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    internal sealed class ResourcesConsoleCommand
    {
        private readonly AggregatedProjectedResourcesUsageReporter projectedReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedReporter;

        internal ResourcesConsoleCommand(AggregatedProjectedResourcesUsageReporter projectedReporter, AggregatedAllocatedResourcesUsageReporter allocatedReporter)
        {
            this.projectedReporter = projectedReporter;
            this.allocatedReporter = allocatedReporter;
        }

        /// <summary>
        /// A new Cmd is built on each read. The command takes no arguments, so PrintResources has
        /// no parameter.
        /// </summary>
        public CmdBase Resources => new Cmd("RESources", "Displays projected and allocated usage of DDR resources.", PrintResources);

        private void PrintResources()
        {
            Console.WriteLine(@"Projected resources:");
            // Usage is read at print time, so each section shows the reporter's value at that
            // moment.
            ResourcesUsagePrinter.Print(projectedReporter.Usage);
            Console.WriteLine(@"Allocated resources:");
            ResourcesUsagePrinter.Print(allocatedReporter.Usage);
        }
    }
}
