/*
 * Assigner function for regularity/regular pairs. ClearDrive accepts only
 * RegularityRegularValueEventArgs and rebuilds it from its Regularity and Regular. Any other input
 * is traced together with the current stack trace and then rejected with
 * ArgumentOutOfRangeException. CollatePrepareData refreshes the valid regularities from the
 * source's FreePlugin on every call.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	using System;
	using System.Diagnostics;
	
	public class ToolbarTreeRegistryTree : PathInfoRegistryTree
	{
		public ToolbarTreeRegistryTree(
			FunctionId functionId, 
			string[] labels,
			EmulatorSerializerRegistryTree source,
			DisplayAs displayAs = DisplayAs.GenericPath) 
			: base(functionId, displayAs, labels, source, DisplayUnits.SpaceSeparated)
		{
		}

		public ToolbarTreeRegistryTree(
			string name,
			AssignerRegularity regularity,
			int group,
			int number,
			string[] labels,
			EmulatorSerializerRegistryTree source,
			DisplayAs displayAs = DisplayAs.GenericPath)
			: this(new FunctionId(name, regularity, group, number), labels, source, displayAs)
		{
		}

		static readonly SeverityTraceSource trace = new SeverityTraceSource("RegularityRegularGenericAssignerFunction", true);

		public override ValueEventArgs ClearDrive(ValueEventArgs currentValue, ValueEventArgs linkedValue, ValueEventArgs linkedRawInputVal, out bool rejected)
		{
			rejected = false;
			var regularityArgs = linkedRawInputVal as RegularityRegularValueEventArgs;
			if (regularityArgs == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not an RegularityRegularValueEventArgs, it is {0}", linkedRawInputVal.GetType());
				// The stack trace is logged so the call path that supplied the wrong value type
				// can be found in the trace.
				trace.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
				throw new ArgumentOutOfRangeException("linkedRawInputVal", "not a RegularityRegularValueEventArgs");
			}

			AssignerRegularity regularity = regularityArgs.Regularity;
			int regular = regularityArgs.Regular;
			return new RegularityRegularValueEventArgs(regularity, regular);
		}

		protected override void CollatePrepareData()
		{
			// Prepare data is created only when none exists, so data set earlier is kept.
			if (PrepareData == null)
			{
				PrepareData = new RegularityRegularPrepareEventArgs();
			}

			var prepareData = PrepareData as RegularityRegularPrepareEventArgs;
			var source = OpenToolbarAndTestStream as EmulatorSerializerRegistryTree;
			// ValidRegularities is reassigned on every collation, so changes in FreePlugin show up
			// the next time data is prepared.
			prepareData.ValidRegularities = source.FreePlugin;
			base.CollatePrepareData();
		}
	}
}
