/*
 * An IconResolver displayed as Unit with no input handling of its own; it declares a static trace
 * source named "EventListDisplay".
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
namespace EventManagement
{
	public class ProcessCollection : IconResolver {
		private static readonly PRIRORA.Severity.SeverityTraceSource DefaultTraceSource = new PRIRORA.Severity.SeverityTraceSource("EventListDisplay", true);
		public ProcessCollection(string applicationName, AssignerRegularity assignerRegularity, int inputCount, int outputCount, EventManager netPositiveEventManager)
			: base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.Unit, netPositiveEventManager) {
		}
	}
}
