/*
 * A 0 to 100 band mix knob shown as a whole number, starting at 50 and using its own legend pair,
 * saved in snapshots as an offset and following its master relatively when grouped. Each value
 * change is logged at verbose level and then handed to the chorus block through SaveContext.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;



namespace AudioServer
{
	/// <summary>
	/// Generic Function implementation for Chorus Cluster Band Split BandMix control.  
	/// </summary>
	internal class PathAttribute : RealGenericFunction
	{
		private XmlFileStack chorusBlock;
		/// <summary>
		/// One default object shared by every instance, in the middle of the 0 to 100 range.
		/// </summary>
		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);

		public PathAttribute(string name,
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
					new string[] { "BMix", "Band Mix" },
					this),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(
                    this
                    ));
		}

		protected override void UpdateHardware()
		{
			XmlFileStack.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitBandMixFunction: Update Hardware called with value {0}", CurrentRealValue);

			chorusBlock.SaveContext();
		}
	}
}
