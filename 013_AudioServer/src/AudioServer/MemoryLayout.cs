/*
 * Defines a real-valued knob function shown as a speed with FX speed legends, built from a shared
 * 0.5 value and the values 0.0 and 1.0 passed to the base. Its storage comes from the given
 * EditorStream's AllocateNetwork, and every hardware update logs and then calls UnregisterStream
 * on that stream.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class MemoryLayout : RealGenericFunction
	{
		private static RealValueEventArgs pathInstance = new RealValueEventArgs(0.5);

		private EditorStream categoryHandle;

		public MemoryLayout(string parentUri, int cancelAvailable, AssignerRegularity containerDisposed, int sessionPosition, EditorStream generatorInstance)
			: base(pathInstance, 0.0, 1.0, double.NaN, double.NaN)
		{
			SetFunctions((GenericAssignerFunction)new KnobGenericAssignerFunction(parentUri, containerDisposed, cancelAvailable, sessionPosition, DisplayAs.RealValue_Speed, StandardLegends.FxSpeedLegends, this, false, ScaleType.Linear, double.NaN, double.NaN), (GenericStorage)new OffsetRealSnapshotStorageGenericStorage(this, generatorInstance.AllocateNetwork), (GenericGrouping)new OffsetRelativeMasterSlaveGenericGrouping(this));
			// Held only for UpdateHardware.
			categoryHandle = generatorInstance;
		}

		private void ReduceView()
		{
		}

		protected override void UpdateHardware()
		{
			EditorStream.generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperSpeedFunction: Update Hardware called with value {0}", base.CurrentRealValue);
			categoryHandle.UnregisterStream();
		}
	}
}
