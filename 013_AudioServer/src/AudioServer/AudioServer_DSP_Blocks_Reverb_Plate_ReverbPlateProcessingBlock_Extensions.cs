/*
 * Defines five real-valued parameter controls for the plate reverb block, each bound to one
 * ConditionAttribute. Each class sets its range and default in the base call. In the constructor
 * it attaches a knob assigner, a snapshot storage tied to the block's AutoSection, and a relative
 * master/slave grouping. When its value reaches hardware, it logs the value and calls one block
 * method, which reads CurrentRealValue back and writes a scaled value into the plate process. The
 * classes share no state other than the block they update.
 */
using System;
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
	class VectorSettings : RealGenericFunction {

		/// <summary>
		/// The block that UpdateHardware calls back into. It is set once in the constructor and
		/// used for its AutoSection as well.
		/// </summary>
		ConditionAttribute block;

		/// <summary>
		/// Range is 0..100 with a default of 80. The static defaultValue is ready here even though
		/// it is declared further down, because static initializers run before any instance
		/// constructor.
		/// </summary>
		public VectorSettings(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, StandardLegends.ReverbColourLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(80);

		protected override void UpdateHardware() {
			// The trace goes out at Verbose level before the block is updated, so the logged value
			// is the one about to be written.
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbColourFunction: Update Hardware called with value {0}", CurrentRealValue);
			// UncheckDialog turns the 0..100 value into a low-pass coefficient using a 500..12000
			// cutoff and the current sample rate. A worked example is given at that method.
			block.UncheckDialog();
		}
	}
	
	class DriveTree : RealGenericFunction {

		ConditionAttribute block;

		/// <summary>
		/// Range is 0..100 with a default of 65. SplitGroup divides by 100, so the default reaches
		/// HighDamp as 0.65.
		/// </summary>
		public DriveTree(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, StandardLegends.ReverbDampingHighLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(65);

		protected override void UpdateHardware() {
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbDampingHighFunction: Update Hardware called with value {0}", CurrentRealValue);
			block.SplitGroup();
		}
	}
	
	class ServerResolver : RealGenericFunction {

		ConditionAttribute block;

		/// <summary>
		/// Range is 0..100 with a default of 30. ToggleReference divides by 100, so the default
		/// reaches LowDamp as 0.3.
		/// </summary>
		public ServerResolver(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, StandardLegends.ReverbDampingLowLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(30);

		protected override void UpdateHardware() {
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbDampingLowFunction: Update Hardware called with value {0}", CurrentRealValue);
			block.ToggleReference();
		}
	}
	
	class TextFileDesigner : RealGenericFunction {

		ConditionAttribute block;

		/// <summary>
		/// Unlike its siblings, this control runs from 100 to 30000 with a default of 1732, and the
		/// knob displays it as a time. HideDevice passes the value through unscaled, so 1732 is
		/// written to Decay as 1732f.
		/// </summary>
		public TextFileDesigner(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 100, 30000, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsTime, StandardLegends.ReverbDecayLegends, this, false, ScaleType.Linear, Double.NaN, 4000, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1732);

		protected override void UpdateHardware() {
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbDecayFunction: Update Hardware called with value {0}", CurrentRealValue);
			block.HideDevice();
		}
	}
	
	class BitmapHelper : RealGenericFunction {

		ConditionAttribute block;

		/// <summary>
		/// Range is 0..100 with a default of 80. SplitQueue writes this to Diffusion as 0.8.
		/// </summary>
		public BitmapHelper(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, StandardLegends.ReverbDiffusionLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(80);

		protected override void UpdateHardware() {
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbDiffusionFunction: Update Hardware called with value {0}", CurrentRealValue);
			// SplitQueue does nothing while the block holds no plate process, so changes made
			// before allocation are not written.
			block.SplitQueue();
		}
	}
}
