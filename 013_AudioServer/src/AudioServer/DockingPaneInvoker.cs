/*
 * Pushes this boolean's value into a TextFileManager through EditView on every hardware update and
 * once at the end of construction, so the TextFileManager's Locked flag and input validity follow
 * this function. The constructor wires a mute-legend switch assigner, FaderMute snapshot storage
 * and a grouping chosen by whether the regularity is a slave one.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class DockingPaneInvoker : BoolGenericFunction
	{
		private readonly TextFileManager lockFunction;
		protected override void UpdateHardware()
		{
this.UpdateLock();
		}
		private void UpdateLock()
		{
this.lockFunction.EditView(base.CurrentBoolValue.BoolValue);
		}
		public DockingPaneInvoker(string name, AssignerRegularity regularity, int regular, int index, BoolValueEventArgs initialValue, TextFileManager lockFunction) : base(initialValue, false)
		{
this.lockFunction = lockFunction;
SwitchGenericAssignerFunction agaf = new SwitchGenericAssignerFunction(name, regularity, regular, index, StandardLegends.MuteLegends, this);
SnapshotStorageGenericStorage by = new SnapshotStorageGenericStorage(this, AutoSection.FaderMute, null);
GenericGrouping genericGrouping;
// Non-slave regularities get NoGroupingMasterSlaveGenericGrouping; slave regularities link to
// their master instead.
bool flag = !AssignerRegularityHelper.IsSlaveRegularity(regularity);
if (flag)
{
	genericGrouping = new NoGroupingMasterSlaveGenericGrouping(this);
}
else
{
	genericGrouping = new LinkToMasterSlaveGenericGrouping(this);
}
base.SetFunctions(agaf, by, genericGrouping);
// Runs after SetFunctions, so the TextFileManager matches the initial value from construction
// onward.
this.UpdateLock();
		}
	}
}
