/*
 * Passes event-source requests that arrive at this assigner function on to the event manager. A
 * configure request gives its unique id, source id and the request itself to ConfigureEventSource.
 * A test request gives both ids and its On flag to ExtractRegistryAndClonePane. Other value types
 * are dropped.
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;

    internal class EmulatorStackActivityService : EventManagerAssignerFunction
    {
        /// <summary>
        /// Passes DisplayAs.EventSource to the base, together with the other arguments.
        /// </summary>
        public EmulatorStackActivityService(string name, AssignerRegularity regularity, int regular, int function, EventManager eventManager)
            : base(name, regularity, regular, function, DisplayAs.EventSource, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // The type is checked before each `as` cast, so the casts below are never null.
            if (e is ConfigureEventSourceValueEventArgs)
            {
                var configEventSourceEventArgs = e as ConfigureEventSourceValueEventArgs;

                m_eventManager.ConfigureEventSource(configEventSourceEventArgs.UniqueId, configEventSourceEventArgs.SourceUniqueId, configEventSourceEventArgs);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                var testEventSourceEventArgs = e as TestEventSourceValueEventArgs;
                m_eventManager.ExtractRegistryAndClonePane(testEventSourceEventArgs.UniqueId, testEventSourceEventArgs.SourceUniqueId, testEventSourceEventArgs.On);
            }
        }
    }
}
