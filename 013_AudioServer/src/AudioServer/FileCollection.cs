/*
 * An editor parameter for early-reflection size. It is a real-valued function with default 100, a
 * log-scale knob shown as a percentage, snapshot storage in the owner's AutoSection and relative
 * grouping. On a hardware update it traces the value and calls the owner's ResolveMenu.
 * ResolveMenu divides the value by 100, so the default 100 reaches the process as 1.0.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	using PRIRORA.AssignerLib.FunctionViewer;

	// See ReverbHallERSizeFunction
	class FileCollection : RealGenericFunction
	{
		public FileCollection(string name, int number, AssignerRegularity regularity, int offset, EditorOptions block)
			: base(defaultValue, 25.0, 175.0, double.NaN, double.NaN, false)
		{
			reverbBlock = block;
			SetFunctions(
				new KnobGenericAssignerFunction(
					name,
					regularity,
					number,
					offset,
					DisplayAs.Percent,
					new string[] { "ERSz", "ER Size" },
					this,
					false,
					ScaleType.Log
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
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0);

		protected override void UpdateHardware()
		{
			EditorOptions.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReverbHallERSizeFunction: Update Hardware called with value {0}", CurrentRealValue);
			reverbBlock.ResolveMenu();
		}
	}
}
