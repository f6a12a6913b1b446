/*
 * A real-valued knob function that tells the BitmapScope passed in to refresh whenever hardware
 * needs updating. Its value is shown to one decimal place on a linear scale, saved as an offset in
 * snapshots of the scope's AutoSection, and grouped by offset.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class AssemblyEditor : RealGenericFunction
	{
		protected override void UpdateHardware()
		{
			imageViewer.UpdatePlugin();
		}

		/// <summary>
		/// The position argument must not be null, because its AutoSection is read while the
		/// storage is built. It is also kept as the target of every hardware update.
		/// </summary>
		public AssemblyEditor(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, BitmapScope position)
			: base(DefaultValue, 0.1, 10, double.NaN, double.NaN)
		{
			// The target is set before SetFunctions runs, so any UpdateHardware call made during
			// setup already finds it.
			imageViewer = position;
			SetFunctions(new KnobGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, DisplayAs.OffsetDisplay1DecimalPlace, NotShownLegend, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Metric, KnobGenericAssignerFunction.LinkBehaviour.Disabled, false, false), new OffsetRealSnapshotStorageGenericStorage(this, position.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
		}
		readonly BitmapScope imageViewer;

		/// <summary>
		/// These short and long legends appear when the knob has no other legend to show.
		/// </summary>
		static readonly string[] NotShownLegend = { "Q", "Bell Q" };
		static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(1);
	}
}
