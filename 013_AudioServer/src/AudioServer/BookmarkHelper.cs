/*
 * An editor parameter for reverb decay. It is a real-valued function owned by an EditorOptions
 * block, with a log-scale knob shown as time, snapshot storage in the block's AutoSection and
 * relative grouping. When its value goes to hardware, it traces the value and calls the block's
 * CloseGroup. CloseGroup writes the value to the DSP process unscaled, so the default 1732 arrives
 * as 1732.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	using PRIRORA.AssignerLib.FunctionViewer;

	// See ReverbHallVerbDecayFunction
	class BookmarkHelper : RealGenericFunction
	{
		public BookmarkHelper(string name, int number, AssignerRegularity regularity, int offset, EditorOptions block)
			: base(defaultValue, 100.0, 30000.0, double.NaN, double.NaN, false)
		{
			reverbBlock = block;
			SetFunctions(
				new KnobGenericAssignerFunction(
					name,
					regularity,
					number,
					offset,
					DisplayAs.Time,
					new string[] { "RvDc", "RevDecay", "Rev Decay" },
					this,
					false,
					ScaleType.Log,
					double.NaN,
					4000.0
				),
				new OffsetRealSnapshotStorageGenericStorage(
					this,
					block.AutoSection
				),
				new OffsetRelativeMasterSlaveGenericGrouping(
					this
				)
			);
		}
		private readonly EditorOptions reverbBlock;
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1732.0);

		protected override void UpdateHardware()
		{
			EditorOptions.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallVerbDecayFunction: Update Hardware called with value {0}", CurrentRealValue);
			reverbBlock.CloseGroup();
		}
	}
}
