/*
 * Passes event-destination requests that arrive at this assigner function on to the event manager.
 * A configure request gives its unique id, destination id and the request itself to
 * ConfigureEventDestination. A test request gives both ids and its On flag to
 * OrderAspectAndClonePane. Any other value type is ignored.
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.Severity;

    internal class AspectStackActivityService : EventManagerAssignerFunction
    {
        /// <summary>
        /// Passes DisplayAs.EventDestination to the base, where the shared constructor arguments
        /// are forwarded unchanged.
        /// </summary>
        public AspectStackActivityService(string name, AssignerRegularity regularity, int regular, int function, EventManager eventManager)
            : base(name, regularity, regular, function, DisplayAs.EventDestination, eventManager)
        {
        }

        private static readonly SeverityTraceSource sts = new SeverityTraceSource("EventDestinationDisplay");

        protected override void Input(ValueEventArgs e)
        {
            // The type test comes first so that each `as` cast below cannot yield null.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                var configEventDestinationEventArgs = e as ConfigureEventDestinationValueEventArgs;

                m_eventManager.ConfigureEventDestination(configEventDestinationEventArgs.UniqueId, configEventDestinationEventArgs.DestinationUniqueId, configEventDestinationEventArgs);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                var testEventDestinationEventArgs = e as TestEventDestinationValueEventArgs;
                m_eventManager.OrderAspectAndClonePane(testEventDestinationEventArgs.UniqueId, testEventDestinationEventArgs.DestinationUniqueId, testEventDestinationEventArgs.On);
            }
        }
    }
}
