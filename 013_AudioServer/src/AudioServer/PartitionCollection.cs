/*
 * A link switch with no grouping that keeps its value in the parent's snapshot section. On slave
 * regularities the assigner is disabled, so only a master can change it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class PartitionCollection : BoolGenericFunction
	{
		private readonly PackageAttribute previousPropStore;

		public PartitionCollection(string uniqueId, AssignerRegularity regularity, int position,
			int instanceFlags, PackageAttribute parent, bool defaultValue, string legendsPostfix = null)
			: base(BoolValueEventArgs.GetBoolValueEventArgs(defaultValue), false)
		{
			previousPropStore = parent;

			string[] legends = { "Link", "TempoLink", "Tempo Link" };
			string[] fullLegends;

			if (legendsPostfix == null)
			{
				fullLegends = legends;
			}
			else
			{
				// With a postfix, the first legend stays bare and each base legend gets a suffixed
				// copy. For example, " 1" gives "Link", "Link 1", "TempoLink 1" and "Tempo Link
				// 1", four entries for three bases.
				fullLegends = new string[legends.Length + 1];
				fullLegends[0] = legends[0];
				for (int index = 0; index < legends.Length; index++)
				{
					fullLegends[index + 1] = legends[index] + legendsPostfix;
				}
			}

			SetFunctions(
				new SwitchGenericAssignerFunction(uniqueId, regularity, position, instanceFlags, fullLegends, this),
				new SnapshotStorageGenericStorage(this, parent.JoinStub.AutoSection), new NoGenericGrouping(this));
			// The function is still created for slaves, but its assigner is marked invalid.
			if (regularity.IsSlaveRegularity())
			{
				((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(false);
			}
		}

		protected override void UpdateHardware()
		{
			//Nothing to do
		}
	}
}
