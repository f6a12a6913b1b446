/*
 * Holds the mute/solo mode as an enum value that starts at the enum's zero value, with a
 * PathProvider as its assigner, plus snapshot storage and master/slave grouping. UpdateHardware
 * does nothing here. The one outward effect is RebuildQueue, which calls the options' InsertDialog
 * when the value it is given carries a mode different from the current one.
 */
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	class ContextFactory : EnumGenericFunction<FormatMonitoringMuteSoloMode>
	{
		private readonly ProjectOptions monitoring;

		public ContextFactory(string name, AssignerRegularity regularity, int group, int index,
			ProjectOptions options)
			: base(defaultValue, null)
		{
			monitoring = options;

			SetFunctions(new PathProvider(name, regularity, group, index, defaultLegends, this),
				new SnapshotStorageGenericStorage(this, options.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly string[] defaultLegends = { "MtSl", "Mute/Solo" };
		private static readonly EnumValueEventArgs<FormatMonitoringMuteSoloMode> defaultValue =
			new EnumValueEventArgs<FormatMonitoringMuteSoloMode>(default(FormatMonitoringMuteSoloMode));

		public void RebuildQueue(ValueEventArgs value)
		{
			EnumValueEventArgs<FormatMonitoringMuteSoloMode> castValue;

			// A null value, or a value of any other type, makes `as` yield null, so the method
			// returns without acting.
			if ((castValue = (value as EnumValueEventArgs<FormatMonitoringMuteSoloMode>)) == null)
			{
				return;
			}

			// An equal mode, for example Solo offered while Solo is current, leads to no call.
			if (castValue.EnumValue != CurrentEnumValue.EnumValue)
			{
				monitoring.InsertDialog();
			}
		}

		protected override void UpdateHardware()
		{
		}
	}
}
