/*
 * Holds an on/off flag labelled LR Folddown, which is off by default. It has a switch assigner,
 * snapshot storage in the options' AutoSection, and master/slave grouping. Each hardware update
 * traces the current value and then calls the options' ConnectEditor, passing no argument.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal class TemplateService : BoolGenericFunction
	{
		private readonly ProjectOptions monitoring;

		public TemplateService(string name, AssignerRegularity regularity, int group, int index,
			ProjectOptions options)
			: base(defaultValue, false)
		{
			monitoring = options;

			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, index, defaultLegends, this),
				new SnapshotStorageGenericStorage(this, options.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly string[] defaultLegends = { "Fold", "LR Folddown" };
		/// <summary>
		/// One shared static default, so every instance starts off.
		/// </summary>
		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

		protected override void UpdateHardware()
		{
			ProjectOptions.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "MultiFormatMonitoringFolddownInFunction: Update Hardware called with value {0}", CurrentBoolValue);

			monitoring.ConnectEditor();
		}
	}
}
