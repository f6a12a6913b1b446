/*
 * Passes event destination commands to the event manager. A configure value goes to SaveBookmark
 * with its unique id, destination id and the full arguments. A test value goes to QuoteSolution
 * with the two ids and its On flag.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using EventCmdValueEventArgs = PRIRORA.NetworkTypes.Events.EventCmdValueEventArgs;
namespace EventManagement
{
	internal class TeltanexSerializer : IconResolver {
		private static readonly PRIRORA.Severity.SeverityTraceSource DefaultTraceSource = new PRIRORA.Severity.SeverityTraceSource("EventDestinationDisplay", true);
		public TeltanexSerializer(string applicationName, AssignerRegularity assignerRegularity, int inputCount, int outputCount, EventManager netPositiveEventManager)
			: base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.UnitDisplay, netPositiveEventManager) {
		}
		/// <summary>
		/// Values of any other type are ignored, and a configure value is checked before a test
		/// value.
		/// </summary>
		protected override void Input(ValueEventArgs e) {
			if (e is ConfigureEventDestinationValueEventArgs)
			{
				var args = e as ConfigureEventDestinationValueEventArgs;
				this.previousCategory.SaveBookmark(args.UniqueId, args.DestinationUniqueId, args);
			}
			else if (e is TestEventDestinationValueEventArgs)
			{
				var args = e as TestEventDestinationValueEventArgs;
				this.previousCategory.QuoteSolution(args.UniqueId, args.DestinationUniqueId, args.On);
			}
		}
	}
}
