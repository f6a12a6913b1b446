/*
 * Defines five more real-valued parameter controls built the same way as the plate ones. Each sets
 * its range and default in the base call, attaches an assigner, snapshot storage and grouping in
 * the constructor, and hands off to its owning block from UpdateHardware. FormService, LineLoader
 * and NodeManager are bound to a Stub and pass their legend text as inline arrays. SolutionSet and
 * SolutionProvider are bound to ConditionAttribute and take their legends from StandardLegends;
 * ConditionAttribute constructs both of them.
 */
using System;
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
	class FormService : RealGenericFunction {
		readonly Stub block;

		/// <summary>
		/// Range is 0..100 with a default of 10. The legend array supplies a short, a medium and a
		/// long label for the same control.
		/// </summary>
		public FormService(string name, int channel, AssignerRegularity regularity, int position, Stub block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, new string[] { "DmpL", "Damp Lo", "Rev Damp Lo" }, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(10);

		/// <summary>
		/// This control writes no trace, unlike its siblings, and calls the block's ToggleReference
		/// directly.
		/// </summary>
		protected override void UpdateHardware() {
			block.ToggleReference();
		}
	}
	
	class LineLoader : RealGenericFunction {
		readonly Stub block;

		/// <summary>
		/// Same range (100..30000), default (1732) and time display as TextFileDesigner, but it is
		/// bound to a Stub.
		/// </summary>
		public LineLoader(string name, int channel, AssignerRegularity regularity, int position, Stub block) : base(defaultValue, 100, 30000, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsTime, new string[] { "RvDc", "RevDecay", "Rev Decay" }, this, false, ScaleType.Linear, Double.NaN, 4000, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1732);

		protected override void UpdateHardware() {
			Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallVerbDecayFunction: Update Hardware called with value {0}", CurrentRealValue);
			block.HideDevice();
		}
	}
	
	class NodeManager : RealGenericFunction {

		Stub block;

		/// <summary>
		/// The lower bound here is 1 rather than 0, and the default of 100 sits at the top of the
		/// range.
		/// </summary>
		public NodeManager(string name, int channel, AssignerRegularity regularity, int position, Stub block) : base(defaultValue, 1, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, new string[] { "RvSz", "Rev Size" }, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

		protected override void UpdateHardware() {
			Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallVerbSizeFunction: Update Hardware called with value {0}", CurrentRealValue);
			// ResolveDatabase on the Stub receives the change; this class does no scaling of its
			// own.
			block.ResolveDatabase();
		}
	}
	
	class SolutionSet : RealGenericFunction {

		ConditionAttribute block;

		/// <summary>
		/// Range is 0..100 with a default of 50. InsertAssistant divides by 100, so the default
		/// reaches ErVerbMix as 0.5.
		/// </summary>
		public SolutionSet(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, StandardLegends.ReverbERVerbMixLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);

		protected override void UpdateHardware() {
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateERVerbMixFunction: Update Hardware called with value {0}", CurrentRealValue);
			// Forwards to InsertAssistant, which writes nothing until the block holds a plate
			// process.
			block.InsertAssistant();
		}
	}
	
	class SolutionProvider : RealGenericFunction {

		ConditionAttribute block;

		/// <summary>
		/// Range is 0..100 with a default of 100. RebuildPartition turns this into a Mix of 1.0,
		/// and a setting of 25 would give 0.25.
		/// </summary>
		public SolutionProvider(string name, int channel, AssignerRegularity regularity, int position, ConditionAttribute block) : base(defaultValue, 0, 100, double.NaN, double.NaN, false) {
			this.block = block;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, position, DisplayAs.DisplayAsReal, StandardLegends.FxMixLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
			             new OffsetRealSnapshotStorageGenericStorage(this,  block.AutoSection),
			             new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		
		static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

		protected override void UpdateHardware() {
			ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateMixFunction: Update Hardware called with value {0}", CurrentRealValue);
			// RebuildPartition reads CurrentRealValue itself, so this method passes no argument.
			block.RebuildPartition();
		}
	}
}
