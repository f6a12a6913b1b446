/*
 * Provides a "RESources" console command that prints DDR resource usage under two headings:
 * projected usage first, then allocated usage, each through ResourcesUsagePrinter. Both reporters
 * come in through the constructor and are read only when the command runs, so each run shows their
 * current Usage.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;

namespace DualDomainRouting
{
	/// <summary>
	/// Command provider for reporting on DDR usage.
	/// </summary>
	internal sealed class ResourcesCommandProvider
	{
		readonly PRIRORA.DualDomainRouting.Reporting.AggregatedProjectedResourcesUsageReporter projectedUsageReporter;

		readonly PRIRORA.DualDomainRouting.Reporting.AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter;

		internal ResourcesCommandProvider(PRIRORA.DualDomainRouting.Reporting.AggregatedProjectedResourcesUsageReporter projectedUsageReporter, PRIRORA.DualDomainRouting.Reporting.AggregatedAllocatedResourcesUsageReporter allocatedUsageReporter)
		{
			this.projectedUsageReporter = projectedUsageReporter;
			this.allocatedUsageReporter = allocatedUsageReporter;
		}

		/// <summary>
		/// Each read of Command builds a new Cmd bound to PrintResources.
		/// </summary>
		public CmdBase Command
		{
			get
			{
				return new Cmd(
					"RESources", "Displays projected and allocated usage of DDR resources.", PrintResources);
			}
		}

		void PrintResources()
		{
			Console.WriteLine("Projected resources:");
			// Usage is read at print time, so each reporter's value reflects the moment the
			// command runs.
			ResourcesUsagePrinter.Print(projectedUsageReporter.Usage);
			Console.WriteLine("Allocated resources:");
			ResourcesUsagePrinter.Print(allocatedUsageReporter.Usage);
		}
	}
}
