/*
 * Routes source-related input values to the event manager. A configure message passes the module
 * unique id, the source unique id and the args to ConfigureEventSource. A test message passes both
 * ids and its On flag to ShowAddinAndJoinDirectory. The base is built with the EventSourceDisplay
 * display kind, and other value types are ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class ToolbarListMemoryResolver : EventManagerAssignerFunction
    {
        public ToolbarListMemoryResolver(string name, AssignerRegularity regularity, int index, int routingId, EventManager eventManager) : base(name, regularity, index, routingId, DisplayAs.EventSourceDisplay, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs)
            {
                ConfigureEventSourceValueEventArgs args = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(args.UniqueId, args.SourceUniqueId, args);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                TestEventSourceValueEventArgs args = e as TestEventSourceValueEventArgs;
                m_eventManager.ShowAddinAndJoinDirectory(args.UniqueId, args.SourceUniqueId, args.On);
            }
        }
    }
}
