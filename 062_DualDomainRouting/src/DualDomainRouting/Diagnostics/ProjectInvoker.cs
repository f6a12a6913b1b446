/*
 * Adds a "RESources" command that prints projected DDR resource usage and then allocated usage.
 * Both reporters are supplied by MEF through the imported private properties after construction,
 * so Execute relies on composition having finished before the command runs.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using System;
using System.ComponentModel.Composition;


namespace DualDomainRouting.Diagnostics
{
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProjectInvoker : ICommand
    {
        private AggregatedProjectedResourcesUsageReporter projectedUsageReporter;
        private AggregatedAllocatedResourcesUsageReporter
            allocatedUsageReporter;

        /// <summary>
        /// MEF assigns these through the setters. The backing fields stay null until that happens.
        /// </summary>
        [Import]
        private AggregatedProjectedResourcesUsageReporter ProjectedUsageReporter
        {
            get { return projectedUsageReporter; }
            set { projectedUsageReporter = value; }
        }

        [Import]
        private AggregatedAllocatedResourcesUsageReporter AllocatedUsageReporter
        {
            get { return allocatedUsageReporter; }
            set { allocatedUsageReporter = value; }
        }

        #region Implementation of ICommand

        public PRIRORA.CmdInterp.CmdBase Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("RESources", "Displays projected and allocated usage of DDR resources.",
                                         Execute);
            }
        }

        private void Execute()
        {
            Console.WriteLine("Projected resources:");

            // The projected section is always printed before the allocated one, each under its own
            // heading.
            ResourcesUsagePrinter.Print(ProjectedUsageReporter.Usage);

            Console.WriteLine("Allocated resources:");

            ResourcesUsagePrinter.Print(AllocatedUsageReporter.Usage);
        }

        #endregion
    }
}
