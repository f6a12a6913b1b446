/*
 * Common base for the event displays. It fixes the shared AssignerFunction options (null initial
 * value, VisibilityForInit on inputs and outputs, Unit display units) and keeps the event manager
 * in previousCategory for subclasses to send their inputs to.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using EventManager = PRIRORA.EventManagement.EventManager;
namespace EventManagement {
	public abstract class IconResolver : AssignerFunction {
		protected readonly EventManager previousCategory;

		protected IconResolver(string assignerName, AssignerRegularity assignerRegularity, int inputCount, int outputCount, DisplayAs pictureType, EventManager netPositiveEventManager)
			: base(assignerName, assignerRegularity, inputCount, outputCount, pictureType, null, InputValidity.Visibility_VisibilityForInit, OutputValidity.Visibility_VisibilityForInit, DisplayUnits.Unit, LedColourType.LedColours_Default, true) {
			this.previousCategory = netPositiveEventManager;
		}
	}
}
