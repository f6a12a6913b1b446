/*
 * A gain function in decibels, limited to the range -10000 to 0, with -85 passed in the first
 * optional slot after the range. It is shown as a signed two-decimal knob. Snapshots and relative
 * master/slave grouping both work by offset. Each change calls SelectPackage on the owning node
 * manager.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ProcessManager : RealGenericFunction
	{
		private readonly NodeManager _fxCore;

		public ProcessManager(string uniqueId, int position, AssignerRegularity regularity,
			int instanceFlags, double defaultValue, NodeManager fxCore)
			: base(new RealValueEventArgs(defaultValue), -10000.0d, 0.0, -85.0d, double.NaN, false)
		{
			_fxCore = fxCore;

			SetFunctions(
				new KnobGenericAssignerFunction(uniqueId, regularity, position, instanceFlags,
					DisplayAs.SignedReal2DpUnitDb, StandardLegends.GainLegends, this, false, gainScaleType: ScaleType.Gain),
				new OffsetRealSnapshotStorageGenericStorage(this, fxCore.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			_fxCore.SelectPackage();
		}
	}
}
