/*
 * Defines a real-valued knob function shown in dB with threshold legends, built from a shared 0.0
 * value and the values -80.0 and 0.0 passed to the base. The constructor wires a knob assigner,
 * snapshot storage made from the given IconCollection's AllocateNetwork, and master-slave
 * grouping. Each hardware update logs the current value and then calls ProcessPlugin on that same
 * collection.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class DriveDesigner : PRIRORA.GenericFunctionLib.RealGenericFunction
	{
		private IconCollection nodePosition;

		private static readonly RealValueEventArgs pathInstance = new RealValueEventArgs(0.0);

		public DriveDesigner(string parentUri, int cancelAvailable, AssignerRegularity containerDisposed, int sessionPosition, IconCollection generatorInstance)
			: base(pathInstance, -80.0, 0.0, double.NaN, double.NaN)
		{
			// Kept only for UpdateHardware; SetFunctions reads the argument directly.
			nodePosition = generatorInstance;
			SetFunctions((PRIRORA.GenericFunctionLib.GenericAssignerFunction)new PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction(parentUri, containerDisposed, cancelAvailable, sessionPosition, DisplayAs.RealValue_dB, PRIRORA.DisplayUtils.StandardLegends.DynThresholdLegends, this, false, ScaleType.Linear, double.NaN, double.NaN), (PRIRORA.GenericFunctionLib.GenericStorage)new PRIRORA.GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(this, generatorInstance.AllocateNetwork), (PRIRORA.GenericFunctionLib.GenericGrouping)new PRIRORA.GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		private void ReduceView()
		{
		}

		protected override void UpdateHardware()
		{
			// Logs through the static trace source on IconCollection, not through the held
			// instance.
			IconCollection.generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserThresholdFunction: Update Hardware called with value {0}", base.CurrentRealValue.RealValue);
			nodePosition.ProcessPlugin();
		}
	}
}
