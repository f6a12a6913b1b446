/*
 * Holds an on/off flag labelled LF to SUB, which is off by default. It has a switch assigner,
 * snapshot storage in the options' AutoSection, and master/slave grouping. Each hardware update
 * traces the current value and then calls the options' UncheckFunction, passing no argument.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal class SelectionSite : BoolGenericFunction
	{
		private readonly ProjectOptions monitoring;

		public SelectionSite(string name, AssignerRegularity regularity, int group, int index,
			ProjectOptions options)
			: base(defaultValue, false)
		{
			monitoring = options;

			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, index, defaultLegends, this),
				new SnapshotStorageGenericStorage(this, options.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly string[] defaultLegends = { "LF", "LF to SUB" };
		/// <summary>
		/// One shared static default, so every instance starts off.
		/// </summary>
		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

		protected override void UpdateHardware()
		{
			ProjectOptions.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "MultiFormatMonitoringBassMgmtInFunction: Update Hardware called with value {0}", CurrentBoolValue);

			monitoring.UncheckFunction();
		}
	}
}
