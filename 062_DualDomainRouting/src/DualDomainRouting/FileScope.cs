using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// This command allows the user to display projected and allocated usage of DDR resources.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="ICommand" />
	/// 
	[Export(typeof(ICommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class FileScope : ICommand
	{
		/// <summary>
		/// <para>
		/// The aggregated projected resources usage reporter.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="AggregatedProjectedResourcesUsageReporter"/>
		/// 
		private AggregatedProjectedResourcesUsageReporter _projectedUsageReporter;

		/// <summary>
		/// <para>
		/// The aggregated allocated resources usage reporter.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="AggregatedAllocatedResourcesUsageReporter"/>
		/// 
		private AggregatedAllocatedResourcesUsageReporter _allocatedUsageReporter;

		/// <summary>
		/// <para>
		/// Gets or sets the aggregated projected resources usage reporter.
		/// </para>
		/// </summary>
		/// 
		/// <value>
		/// <para>
		/// The aggregated projected resources usage reporter.
		/// </para>
		/// </value>
		/// 
		/// <seealso cref="AggregatedProjectedResourcesUsageReporter"/>
		/// 
		[Import]
		private AggregatedProjectedResourcesUsageReporter ProjectedUsageReporter
		{
			// The MEF property imports store into the backing fields, so the fields are null until
			// composition completes.
			get => _projectedUsageReporter;
			set => _projectedUsageReporter = value;
		}

		/// <summary>
		/// <para>
		/// Gets or sets the aggregated allocated resources usage reporter.
		/// </para>
		/// </summary>
		/// 
		/// <value>
		/// <para>
		/// The aggregated allocated resources usage reporter.
		/// </para>
		/// </value>
		/// 
		/// <seealso cref="AggregatedAllocatedResourcesUsageReporter"/>
		/// 
		[Import]
		private AggregatedAllocatedResourcesUsageReporter AllocatedUsageReporter
		{
			get => _allocatedUsageReporter;
			set => _allocatedUsageReporter = value;
		}

		public CmdBase Cmd => new Cmd("RESources", "Displays projected and allocated usage of DDR resources.",
			this.PrintResources);

		/// <summary>
		/// <para>
		/// Action that will be performed when the command is executed.
		/// </para>
		/// </summary>
		/// 
		private void PrintResources()
		{
			// Projected usage is printed before allocated usage, each under its own heading.
			Console.WriteLine("Projected resources:");
			ResourcesUsagePrinter.Print(ProjectedUsageReporter.Usage);

			Console.WriteLine("Allocated resources:");
			ResourcesUsagePrinter.Print(AllocatedUsageReporter.Usage);
		}
	}
}
