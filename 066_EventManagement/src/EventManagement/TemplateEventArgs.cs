/*
 * An IconResolver shown as Unit_up. It sends cue action inputs to the event manager's
 * SaveRegistry, with itself as the first argument, and ignores every other input.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
namespace EventManagement {
	public class TemplateEventArgs : IconResolver {
		public TemplateEventArgs(string applicationName, AssignerRegularity assignerRegularity, int inputCount,
								 int outputCount, EventManager netPositiveEventManager)
				: base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.Unit_up,
					   netPositiveEventManager) {
		}

		protected override void Input(ValueEventArgs e) {
			if (e is EventCueActionValueEventArgs)
				this.previousCategory.SaveRegistry(this, e as EventCueActionValueEventArgs);
		}
	}
}
