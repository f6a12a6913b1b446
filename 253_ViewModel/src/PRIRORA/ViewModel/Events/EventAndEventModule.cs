/*
 * Pairs an event with one of its source or destination modules and reports the module's current
 * position in that event's list.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.ViewModel.Events
{
    public class EventAndEventModule : UIFramework.ViewModel
    {
        public Event Event => m_event;

        public EventModule EventModule => m_eventModule;

        /// <summary>
        /// Recomputed on every read by searching the event's source or destination list by unique
        /// id; returns -1 when the module is neither kind or is no longer in the list.
        /// </summary>
        public int EventModuleIndex
        {
            get
            {
                if (EventModule is EventSource eventSources)
                {
                    return Event.IndexOfEventSourceWithUniqueId(eventSources.UniqueId);
                }

                if (EventModule is EventDestination eventDestinations)
                {
                    return Event.IndexOfEventDestinationWithUniqueId(eventDestinations.UniqueId);
                }

                return -1;
            }
        }

        public EventAndEventModule(
            Event eventObj,
            EventModule eventModuleObj)
        {
            m_event = eventObj;
            m_eventModule = eventModuleObj;
        }

        private readonly Event m_event;
        private readonly EventModule m_eventModule;
    }
}
