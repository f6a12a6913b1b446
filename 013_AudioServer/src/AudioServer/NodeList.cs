/*
 * A boolean generic function locked to true. Any requested value is replaced by true, and each
 * hardware update asks the owning pane to select its emulator.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;

namespace AudioServer
{
	internal class NodeList : BoolGenericFunction
	{
		public DeviceParameterId Id;
		private readonly DockingPaneDesigner _owner;

		public NodeList(string name, AssignerRegularity regularity, int regular, string[] keywords, DockingPaneDesigner owner) : base(BoolValueEventArgs.True, false)
		{
			_owner = owner;
			SetFunctions(new SwitchGenericAssignerFunction(new FunctionId(name, regularity, regular, 0),
					                                               keywords, this),
				         new SnapshotStorageGenericStorage(this, owner.AutoSection, null),
				         new NoGenericGrouping(this));

			// Public protocol parameter id for this function.
			Id = DbSoundscapeOscProtocol.SetPathEnableInt;
		}

		protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
		{
			// Any request, false included, becomes true.
			return BoolValueEventArgs.True;
		}

		protected override void UpdateHardware()
		{
			_owner.SelectEmulator();
		}
	}
}
