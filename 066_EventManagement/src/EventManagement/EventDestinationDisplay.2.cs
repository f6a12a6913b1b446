/*
 * Receives event-destination commands through the assigner and passes them to the EventManager; it
 * is shown as a command event destination. A configure command passes the event's unique id, the
 * destination's unique id and the full args to ConfigureEventDestination. A test command passes
 * the two ids and its On flag to ProcessConfig.
 */
using System;

using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
	internal class EventDestinationDisplay : EventManagerAssignerFunction
	{
		private static readonly SeverityTraceSource sLogger = new SeverityTraceSource("EventDestinationDisplay");

        public EventDestinationDisplay(String name,
                                        AssignerRegularity regularity,
                                        int moduleId,
                                        int portNumber,
                                        EventManager eventManager) :
            base(name, regularity, moduleId, portNumber, DisplayAs.COMMAND_EVENT_DESTINATION, eventManager)
        {
        }

        /// <summary>
        /// Receives a configuration or test command for an event destination from the Assigner.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Value types other than these two are ignored.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs args = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(args.UniqueId, args.DestinationUniqueId, args);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs args = e as TestEventDestinationValueEventArgs;
                // A test carries only the on/off state, not any settings.
                m_eventManager.ProcessConfig(args.UniqueId, args.DestinationUniqueId, args.On);
            }
        }
	}
}
