/*
 * Wraps a stored integer setting with minimum and maximum limits for one transmission-mode block.
 * It raises containerInstance on updates while the block's mode is active, and again whenever
 * FindDevice replays it.
 */
using System;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class Template : IntRealGenericFunction, TeltanexContext
	{
		protected readonly ComponentDesigner previousColor;

		public Template(string name, AssignerRegularity regularity, int index, int mode, string[] names, RealValueEventArgs defaultValue, ComponentDesigner block, double minimum, double maximum) : base(defaultValue, minimum, maximum, double.NaN, double.NaN, false)
		{
			this.previousColor = block;
			// Its assigner is a linear knob shown by regularity and regular, and snapshot storage
			// follows the block's AutoSection, as with the boolean and enum variants.
			this.SetFunctions(new KnobGenericAssignerFunction(name, regularity, index, mode, DisplayAs.DisplayAsRegularityAndRegular, names, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1.0), new SnapshotStorageGenericStorage(this, block.AutoSection), new NoGenericGrouping(this));
		}

		public event EventHandler containerInstance;
		private void RaiseChanged() { EventHandler handler = this.containerInstance; if (handler != null) { handler(this, EventArgs.Empty); } }

		public int ChangeTextFile { get { return this.CurrentIntValue; } }
		void TeltanexContext.FindDevice() { this.RaiseChanged(); }
		protected override void UpdateHardware()
		{
			if (this.previousColor.ReduceClient) { this.RaiseChanged(); }
		}
	}
}
