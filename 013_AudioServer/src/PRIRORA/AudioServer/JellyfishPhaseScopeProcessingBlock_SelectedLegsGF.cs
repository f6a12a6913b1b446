/*
 * Holds the current leg selection of a phase-scope block as a generic function, stored in the
 * block's snapshot section and linked between master and slave. Whenever its value reaches the
 * hardware, it refreshes the block's leg-select LEDs and then writes the selected legs to the DSP.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer {
	class JellyfishPhaseScopeProcessingBlock_SelectedLegsGF: GenericFunction {
		private static readonly JellyfishSelectedLegsValueEventArgs InitialValue = new JellyfishSelectedLegsValueEventArgs(0, 1);
		private readonly JellyfishPhaseScopeProcessingBlock parentBlock;

		/// <summary>
		/// Null if the base value is not a selected-legs value.
		/// </summary>
		public JellyfishSelectedLegsValueEventArgs CurrentValue { get { return base.CurrentValue as JellyfishSelectedLegsValueEventArgs; } }

		public JellyfishPhaseScopeProcessingBlock_SelectedLegsGF(string ssname, AssignerRegularity regularity, int ctrl, int unit, JellyfishPhaseScopeProcessingBlock block)
			:base(InitialValue, false)
		{
			parentBlock = block;
			SetFunctions(
				new NoGenericAssignerFunction(ssname, regularity,ctrl,unit,this),
				new SnapshotStorageGenericStorage(this, block.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this)
			);
		}
			
		protected override void UpdateHardware() {
			parentBlock.UpdateLegSelectDisplays();
			parentBlock.DoUpdateLegSelect();
		}
	}
}
