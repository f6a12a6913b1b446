/*
 * Exposes the stereo monitoring leg choice as an enum value that starts at Both. The constructor
 * wires up three pieces: an assigner that notifies and invalidates on display, snapshot storage in
 * the options' AutoSection, and master/slave grouping. Each hardware update writes the current
 * value to the Verbose trace and then hands off to the manager's EnableProject.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal class AspectManager : EnumGenericFunction<StereoMonitoringLegChoice>
	{
		private readonly TeltanexManager monitoring;

		public AspectManager(string name, AssignerRegularity regularity, int group, int index,
			TeltanexManager options)
			: base(defaultValue, null)
		{
			// Kept so that UpdateHardware can reach the manager given as options; the base call
			// has already run, using the static default.
			monitoring = options;

			SetFunctions(
				new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(name, regularity, group, index,
					defaultLegends, this, DisplayAs.Notify_With_Invalidate),
				new SnapshotStorageGenericStorage(this, options.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly string[] defaultLegends = { "From", "Mono From" };

		private static readonly EnumValueEventArgs<StereoMonitoringLegChoice> defaultValue =
			new EnumValueEventArgs<StereoMonitoringLegChoice>(StereoMonitoringLegChoice.Both);

		protected override void UpdateHardware()
		{
			TeltanexManager.rootFont.TraceEvent(TraceEventType.Verbose, 0,
				"FormatMonitoringMonoFromFunction: Update Hardware called with value {0}",
				CurrentEnumValue);

			monitoring.EnableProject();
		}
	}
}
