/*
 * Assigner function that forwards value events about event sources to the event manager. Configure
 * requests go to ConfigureEventSource with both ids and the args. Test requests go to
 * CheckActivity with the ids and the On flag. Any other value event is dropped.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class EventSourceDisplayFunction : EventManagerAssignerFunction
    {
        public EventSourceDisplayFunction(string name, AssignerRegularity regularity, int regular, int index, EventManager eventManager) : base(name, regularity, regular, index, (DisplayAs)74, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs)
            {
                var configureArgs = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(configureArgs.UniqueId, configureArgs.SourceUniqueId, configureArgs);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                var testArgs = e as TestEventSourceValueEventArgs;
                m_eventManager.CheckActivity(testArgs.UniqueId, testArgs.SourceUniqueId, testArgs.On);
            }
        }
    }
}
