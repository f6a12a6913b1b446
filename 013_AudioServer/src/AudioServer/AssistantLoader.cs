/*
 * A real-valued knob function that forwards hardware updates to the BitmapScope it is given. It is
 * shown as a frequency on a logarithmic scale and defaults to 1000. Snapshots store it as a
 * factor, and grouping is factor-relative rather than offset-relative.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class AssistantLoader : RealGenericFunction
	{
		protected override void UpdateHardware()
		{
			settingFrame.CopyAction();
		}

		/// <summary>
		/// The position argument must not be null, since the storage reads position.AutoSection.
		/// Base arguments 100 and 10000 go alongside the default of 1000.
		/// </summary>
		public AssistantLoader(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, BitmapScope position)
			: base(DefaultValue, 100, 10000, double.NaN, double.NaN)
		{
			settingFrame = position;
			// The factor-based storage and grouping fit a logarithmic value, where changes are
			// ratios rather than differences.
			SetFunctions(new KnobGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, DisplayAs.Frequency, NotShownLegend, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1, DisplayUnits.Metric, KnobGenericAssignerFunction.LinkBehaviour.Disabled, false, false), new FactorRealSnapshotStorageGenericStorage(this, position.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this, null));
		}
		readonly BitmapScope settingFrame;

		static readonly string[] NotShownLegend = { "Freq", "Bell Freq", "Bell Frequency" };
		static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(1000);
	}
}
