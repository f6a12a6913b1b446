/*
 * A gain knob limited to -30 to +30, shown in dB as an expander and starting at 0. Its hardware
 * update calls AllocateFile on the StoreLoader it was given. That StoreLoader also supplies the
 * snapshot section, and the grouping is offset-relative to a master.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class DockingPaneScope : RealGenericFunction
	{
		private static readonly string[] Legends = new string[]
		{
			"Gain"
		};
		/// <summary>
		/// Shared start value of 0, the midpoint of the -30..30 range passed to the base
		/// constructor.
		/// </summary>
		private static readonly RealValueEventArgs DefaultGain = new RealValueEventArgs(0.0);
		private readonly StoreLoader storeLoader;
		protected override void UpdateHardware()
		{
this.storeLoader.AllocateFile();
		}
		public DockingPaneScope(string name, AssignerRegularity regularity, int regular, int index, StoreLoader storeLoader) : base(DockingPaneScope.DefaultGain, -30.0, 30.0, double.NaN, double.NaN, false)
		{
base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Expander, DockingPaneScope.Legends, this, false, default(ScaleType), double.NaN, double.NaN, 1.0, DisplayUnits.dB, KnobGenericAssignerFunction.LinkBehaviour.None, false, false, 1.0), new OffsetRealSnapshotStorageGenericStorage(this, storeLoader.AutoSection, null), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
this.storeLoader = storeLoader;
		}
	}
}
