/*
 * Forwards event-source commands from a display to the EventManager. A configure command goes to
 * ConfigureEventSource with the event's and the source's unique ids, and a test command goes to
 * CopyStore with those ids and its On flag. Any other input is ignored.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    class QueueContextDriveConverter : EventManagerAssignerFunction
    {
        public QueueContextDriveConverter(string name, AssignerRegularity regularity, int index, int regular, EventManager eventManager)
            :base(name, regularity, index, regular, DisplayAs.DisplayAsEventSource, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs)
            {
                var evCmd = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(evCmd.UniqueId, evCmd.SourceUniqueId, evCmd);
            }
            else
            {
                if (e is TestEventSourceValueEventArgs)
                {
                    var evCmd = e as TestEventSourceValueEventArgs;
                    m_eventManager.CopyStore(evCmd.UniqueId, evCmd.SourceUniqueId, evCmd.On);
                }
            }
        }
    }
}
