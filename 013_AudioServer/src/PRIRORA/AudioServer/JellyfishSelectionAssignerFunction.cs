/*
 * A leg-select button that, on each trigger, passes its own Index to the phase-scope block's
 * LegSelect, which works out and stores the new selection.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer {
	class JellyfishSelectionAssignerFunction: TriggerSwitchAssignerFunction {
		private readonly JellyfishPhaseScopeProcessingBlock attachedProcessingBlock;

		public JellyfishSelectionAssignerFunction( string SSName, AssignerRegularity Superctrl, int Ctrl, int Unit, JellyfishPhaseScopeProcessingBlock Parent)
			: base(SSName, Superctrl, Ctrl, Unit)
		{
			attachedProcessingBlock = Parent;
		}

		protected override void TriggerInput() {
			attachedProcessingBlock.LegSelect(Index);
		}
	}
}
