/*
 * A 0 to 100 knob shown as a whole number with the mod depth mid legends, starting at 11, saved in
 * snapshots as an offset and following its master relatively when grouped. Each value change is
 * logged at verbose level and then passed to the chorus block as action 1.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;



namespace AudioServer
{
	/// <summary>
	/// Generic Function implementation for Chorus Cluster Band Split ModDepthMid 
	/// </summary>
	internal class ChorusBandSplitModDepthMidFunction : RealGenericFunction
	{
		private XmlFileStack chorusBlock;
		/// <summary>
		/// One default object shared by every instance and passed to the base constructor together
		/// with the 0 to 100 range.
		/// </summary>
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(11);

		public ChorusBandSplitModDepthMidFunction(string name,
			int index,
			AssignerRegularity regularity,
			int subIndex,
			XmlFileStack block)
			: base(defaultValue, 0, 100.0, double.NaN, double.NaN, false)
		{
			chorusBlock = block;

			SetFunctions(
				new KnobGenericAssignerFunction(
					name, regularity, index,
					subIndex,
					DisplayAs.DisplayAsInt,
					StandardLegends.ModDepthMidLegends,
					this),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(
                    this
                    )
            );
		}

		protected override void UpdateHardware()
		{
			XmlFileStack.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitModDepthMidFunction: Update Hardware called with value {0}",
				CurrentRealValue);

			// Index 1 marks the mid band; the high and low controls call the same method with 2
			// and 0, and no value is passed.
			chorusBlock.InsertAction(1);
		}
	}
}
