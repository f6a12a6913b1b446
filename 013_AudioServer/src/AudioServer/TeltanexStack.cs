/*
 * A boolean Play switch that starts true, uses the StoreLoader's section for snapshots and always
 * links to a master. Its hardware update does nothing, so the value only reaches the assigner, the
 * snapshot storage and the grouping.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class TeltanexStack : BoolGenericFunction
	{
		private static readonly string[] Legends = new string[]
		{
			"Play"
		};
		private readonly StoreLoader storeLoader;
		protected override void UpdateHardware()
		{
		}
		public TeltanexStack(string name, AssignerRegularity regularity, int regular, int index, StoreLoader storeLoader) : base(BoolValueEventArgs.True, false)
		{
this.storeLoader = storeLoader;
base.SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, TeltanexStack.Legends, this), new SnapshotStorageGenericStorage(this, storeLoader.AutoSection, null), new LinkToMasterSlaveGenericGrouping(this));
		}
	}
}
