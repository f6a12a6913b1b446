using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
	/// <summary>
	/// A bool function that runs a given action when the hardware is updated.
	/// </summary>
	internal class ToolbarStream : BoolGenericFunction
	{
		private readonly Action onHardwareUpdate;

		/// <summary>
		/// snapshotSource must not be null, because its RegisterAssistant is read at construction.
		/// </summary>
		public ToolbarStream(string name, AssignerRegularity assignerClass, int assignerId, int switchIndex, string[] valueNames, StubFactory snapshotSource, Action hardwareUpdateAction)
			: base(defaultValue, false)
		{
			onHardwareUpdate = hardwareUpdateAction;

			SetFunctions(new SwitchGenericAssignerFunction(name, assignerClass, assignerId, switchIndex, valueNames, this),
				new SnapshotStorageGenericStorage(this, snapshotSource.RegisterAssistant), new NoGenericGrouping(this));
		}

		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
		protected override void UpdateHardware()
		{
			// hardwareUpdateAction must be non-null or every hardware update throws.
			onHardwareUpdate();  // Call the action given on declaration
		}
	}
}
