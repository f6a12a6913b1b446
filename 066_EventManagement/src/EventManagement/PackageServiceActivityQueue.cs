/*
 * Lists the destinations of one event by supplying them to ActionListActivityQueue through
 * ClosePartition.
 */
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	internal class PackageServiceActivityQueue : ActionListActivityQueue<PRIRORA.EventManagement.EventDestination, EventDestinationType>
	{
		private const string VERB = "ListDests";
		private const string DESCR = "List Event Destinations in the Event.";

		public PackageServiceActivityQueue(CmdLevel mv, int eventId) :
			base(VERB, DESCR, mv, eventId)
		{ }

		protected override List<PRIRORA.EventManagement.EventDestination> ClosePartition
		{
			get
			{
				// queryHeader serves as the unique id. An unknown event yields null, which makes
				// the base print its refresh hint; otherwise a copy of the destination list is
				// tabulated.
				PRIRORA.EventManagement.Event evnt = PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>.Instance.FindEventByUniqueId(queryHeader);

				return ((evnt == null) ? null : evnt.GetEventDestinationsCopy());
			}
		}
	}
}
