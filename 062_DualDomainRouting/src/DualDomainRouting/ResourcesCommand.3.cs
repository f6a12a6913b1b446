/*
 * Builds a console command that prints two resource usage reports in a fixed order: projected
 * usage first, then allocated usage, each under its own heading. Both reporters are supplied once
 * through the constructor, and their Usage is read only when the command runs, so output reflects
 * the values at that moment.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using System;

namespace DualDomainRouting
{
    internal sealed class ResourcesCommand
    {
        private readonly AggregatedProjectedResourcesUsageReporter projectedReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedReporter;

        internal ResourcesCommand(AggregatedProjectedResourcesUsageReporter projectedReporter, AggregatedAllocatedResourcesUsageReporter allocatedReporter)
        {
            this.projectedReporter = projectedReporter;
            this.allocatedReporter = allocatedReporter;
        }

        /// <summary>
        /// The command takes no arguments, and each read of this property returns a new command
        /// object.
        /// </summary>
        public CmdBase Command => new Cmd("RESources", "Displays projected and allocated usage of DDR resources.",
                                            delegate ()
                                            {
                                                Console.WriteLine("Projected resources:");
                                                ResourcesUsagePrinter.Print(projectedReporter.Usage);
                                                Console.WriteLine("Allocated resources:");
                                                ResourcesUsagePrinter.Print(allocatedReporter.Usage);
                                            });
    }
}
