/*
 * Defines a real-valued knob function shown in milliseconds with release legends, built from a
 * shared 100.0 value and the values 10.0 and 1200.0 passed to the base. Each hardware update calls
 * ExtractTreeNode on the given PaneTree with a value fixed at construction, and logs nothing.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class TeltanexResolver : RealGenericFunction
	{
		private static readonly RealValueEventArgs fontAvailable = new RealValueEventArgs(100.0);

		private readonly int versionCache;

		private readonly PaneTree currentWindowAndcancelAvailable;

		public TeltanexResolver(string parentUri, AssignerRegularity cancelAvailable, int containerDisposed, int sessionPosition, PaneTree generatorInstance)
			: base(fontAvailable, 10.0, 1200.0, double.NaN, double.NaN)
		{
			currentWindowAndcancelAvailable = generatorInstance;
			// One less than sessionPosition, so position 1 gives 0 and position 0 gives -1.
			versionCache = sessionPosition - 1;
			SetFunctions((GenericAssignerFunction)new KnobGenericAssignerFunction(parentUri, cancelAvailable, containerDisposed, sessionPosition, DisplayAs.RealValue_ms, StandardLegends.DynReleaseLegends, this, false, ScaleType.Linear, double.NaN, double.NaN), (GenericStorage)new OffsetRealSnapshotStorageGenericStorage(this, generatorInstance.AllocateNetwork), (GenericGrouping)new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			currentWindowAndcancelAvailable.ExtractTreeNode(versionCache);
		}
	}
}
