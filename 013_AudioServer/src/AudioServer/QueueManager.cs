/*
 * Defines a real-valued knob function shown in dB with its own legend texts, built from a shared
 * 0.0 value and the values -12.0 and 12.0 passed to the base. Storage comes from the given
 * SelectionContext's AllocateNetwork, and each hardware update logs the value and then calls
 * BatchBuildDatabase on that context.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class QueueManager : RealGenericFunction
	{
		/// <summary>
		/// Short and long legend texts handed to the knob instead of a StandardLegends set.
		/// </summary>
		private static readonly string[] childOptions = new string[2] { "Treb", "Treble" };

		private readonly SelectionContext categoryHandle;

		private static readonly RealValueEventArgs pathInstance = new RealValueEventArgs(0.0);

		public QueueManager
			(
				string parentUri, 
				AssignerRegularity cancelAvailable, 
				int containerDisposed, 
				int sessionPosition, 
				SelectionContext generatorInstance
			)
			: base(pathInstance, -12.0, 12.0, double.NaN, double.NaN)
		{
			categoryHandle = generatorInstance;
			SetFunctions((GenericAssignerFunction)new KnobGenericAssignerFunction(parentUri, cancelAvailable, containerDisposed, sessionPosition, DisplayAs.RealValue_dB, childOptions, this, false, ScaleType.Linear, double.NaN, double.NaN), (GenericStorage)new OffsetRealSnapshotStorageGenericStorage(this, generatorInstance.AllocateNetwork), (GenericGrouping)new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		private void ReduceView()
		{
		}

		protected override void UpdateHardware()
		{
			SelectionContext.generatorHandle.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoTrebleFunction: Update Hardware called with value {0}", base.CurrentRealValue.RealValue);
			categoryHandle.BatchBuildDatabase();
		}
	}
}
