/*
 * A frequency function that defaults to 1000 Hz and is bounded from 20 Hz to 20 kHz. It is shown
 * on a log-scale knob with frequency legends, with 0.4 passed in the knob's step-size position.
 * Snapshots and master/slave grouping both work by factor. Each change calls DetachToolbox on the
 * owning node manager.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class LineFactory : IntRealGenericFunction
	{
		private readonly NodeManager _fxCore;

		/// <summary>
		/// One static default instance is shared by every LineFactory.
		/// </summary>
		private static readonly RealValueEventArgs defaultFrequency = new RealValueEventArgs(1000d);

		public LineFactory(string uniqueId, int position, AssignerRegularity regularity, int instanceFlags,
			NodeManager fxCore)
			: base(defaultFrequency, 20d, 20000d, double.NaN, double.NaN, false)
		{
			_fxCore = fxCore;

			SetFunctions(
				new KnobGenericAssignerFunction(uniqueId, regularity, position, instanceFlags,
					DisplayAs.Frequency, StandardLegends.FreqLegends, this, false, ScaleType.Log,
					double.NaN, double.NaN, 0.4),
				new FactorRealSnapshotStorageGenericStorage(this, fxCore.AutoSection),
				new FactorRelativeMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			_fxCore.DetachToolbox();
		}
	}
}
