/*
 * Holds the bass-management low-pass filter order as an enum value that starts at the enum's zero
 * value. The constructor sets up a notifying assigner, snapshot storage in the options'
 * AutoSection, and master/slave grouping. Each hardware update writes the current value to the
 * Verbose trace and then calls the options' ShowSolution, which takes no argument.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal class LineSettings : EnumGenericFunction<BassManagementFilterOrder>
	{
		private readonly ProjectOptions monitoring;

		public LineSettings(string name, AssignerRegularity regularity, int group, int index,
			ProjectOptions options)
			: base(defaultValue, null)
		{
			monitoring = options;

			SetFunctions(
				new EnumGenericAssignerFunction<BassManagementFilterOrder>(name, regularity, group, index,
					defaultLegends, this, DisplayAs.Notify_With_Invalidate),
				new SnapshotStorageGenericStorage(this, options.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// default(BassManagementFilterOrder) is the enum's zero value, whichever member that is.
		/// </summary>
		private static readonly EnumValueEventArgs<BassManagementFilterOrder> defaultValue =
			new EnumValueEventArgs<BassManagementFilterOrder>(default(BassManagementFilterOrder));

		private static readonly string[] defaultLegends = { "LPO", "LP Order", "Low Pass Order" };

		protected override void UpdateHardware()
		{
			ProjectOptions.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
				"MultiFormatMonitoringBassMgmtLowPassOrderFunction: Update Hardware called with value {0}",
				CurrentEnumValue);

			monitoring.ShowSolution();
		}
	}
}
