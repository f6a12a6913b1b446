/*
 * Defines the RESources console command, which prints two tables in a fixed order: projected usage
 * first, then allocated usage. Each table comes from an aggregated reporter supplied through the
 * constructor and is formatted by ResourcesUsagePrinter.
 */
namespace DualDomainRouting
{
    using System;
    using PRIRORA.CmdInterp;
    using PRIRORA.DualDomainRouting.Reporting;

    /// <summary>
    /// Provides the command that displays the usage of DDR resources.
    /// </summary>
    internal sealed class ResourcesCommand
    {
        /// <summary>
        /// The reporters are kept for the command's lifetime, and Usage is read at each execution,
        /// so the output reflects the values current when the command runs.
        /// </summary>
        private readonly AggregatedProjectedResourcesUsageReporter projectedReporter;
        private readonly AggregatedAllocatedResourcesUsageReporter allocatedReporter;

        /// <summary>
        /// Init supplies both reporters from its own imported constructor arguments.
        /// </summary>
        internal ResourcesCommand(
            AggregatedProjectedResourcesUsageReporter projectedReporter,
            AggregatedAllocatedResourcesUsageReporter allocatedReporter)
        {
            this.projectedReporter = projectedReporter;
            this.allocatedReporter = allocatedReporter;
        }

        /// <summary>
        /// Gets a command to display resource usage.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                // No argument definitions are passed, matching the parameterless Execute.
                return new Cmd(
                    "RESources",
                    "Displays projected and allocated usage of DDR resources.",
                    Execute);
            }
        }

        private void Execute()
        {
            // A header precedes each table because the two tables have identical columns and could
            // not otherwise be told apart.
            Console.WriteLine("Projected resources:");
            PRIRORA.DualDomainRouting.Diagnostics.ResourcesUsagePrinter.Print(projectedReporter.Usage);

            Console.WriteLine("Allocated resources:");
            PRIRORA.DualDomainRouting.Diagnostics.ResourcesUsagePrinter.Print(allocatedReporter.Usage);
        }
    }
}
