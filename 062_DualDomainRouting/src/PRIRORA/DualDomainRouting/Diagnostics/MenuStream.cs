/*
 * A shared, MEF-exported "RESources" command that prints projected and then allocated DDR resource
 * usage, each under its own heading. Both reporters are property imports, so composition sets them
 * after construction. Until then they are unset.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;

namespace PRIRORA.DualDomainRouting.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    internal sealed class MenuStream : ICommand
    {
        #region Imports

        [Import]
        private AggregatedProjectedResourcesUsageReporter ProjectedUsageReporter { get; set; }

        [Import]
        private AggregatedAllocatedResourcesUsageReporter AllocatedUsageReporter { get; set; }

        #endregion

        #region ICommand

        public CmdBase Cmd => new Cmd(
            "RESources",
            "Displays projected and allocated usage of DDR resources.",
            ShowResourcesUsage);

        #endregion

        #region Private Methods

        /// <summary>
        /// The order is fixed: projected usage prints before allocated usage. Each reporter's Usage
        /// is read at the moment the command runs, not cached.
        /// </summary>
        private void ShowResourcesUsage()
        {
            Console.WriteLine("Projected resources:");
            ResourcesUsagePrinter.Print (ProjectedUsageReporter.Usage);

            Console.WriteLine("Allocated resources:");
            ResourcesUsagePrinter.Print(AllocatedUsageReporter.Usage);
        }

        #endregion
    }
}
