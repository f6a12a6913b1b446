/*
 * An IconResolver displayed as Counter with no input handling of its own; it declares a static
 * trace source named "EventDisplay".
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
namespace EventManagement
{
	internal class XmlFileQueue : IconResolver {
		private static readonly PRIRORA.Severity.SeverityTraceSource DefaultTraceSource = new PRIRORA.Severity.SeverityTraceSource("EventDisplay", true);
		public XmlFileQueue(string applicationName, AssignerRegularity assignerRegularity, int inputCount, int outputCount, EventManager netPositiveEventManager)
			: base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.Counter, netPositiveEventManager) {
		}
	}
}
