/*
 * Lists the sources of one event through ActionListActivityQueue, like the destination command but
 * with EventSource modules.
 */
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	internal class PluginSiteActivityQueue : ActionListActivityQueue<PRIRORA.EventManagement.EventSource, EventSourceType>
	{
		private const string VERB = "ListSources";
		private const string DESCR = "List Event Sources in the Event.";

		public PluginSiteActivityQueue(CmdLevel mv, int eventId) :
			base(VERB, DESCR, mv, eventId)
		{ }

		protected override List<PRIRORA.EventManagement.EventSource> ClosePartition
		{
			get
			{
				// Null when no event has the unique id queryHeader, which makes the base report an
				// error; otherwise the event's copied source list.
				PRIRORA.EventManagement.Event evnt = PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>.Instance.FindEventByUniqueId(queryHeader);

				return ((evnt == null) ? null : evnt.GetEventSourcesCopy());
			}
		}
	}
}
