/*
 * Receives event-source commands through the assigner and passes them to the EventManager; it is
 * shown as a command event source. A configure command passes the event's unique id, the source's
 * unique id and the full args to ConfigureEventSource. A test command passes the two ids and its
 * On flag to ReplaceMethod.
 */
using System;

using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
namespace EventManagement
{
	internal class EventSourceDisplay : EventManagerAssignerFunction
	{
        /// <summary>
        ///  Initializes a new EventSourceDisplay.
        /// </summary>
        public EventSourceDisplay(String name,
                                            AssignerRegularity regularity,
                                            int moduleId,
                                            int portNumber,
                                            EventManager eventManager) :
                        base(name, regularity, moduleId, portNumber, DisplayAs.COMMAND_EVENT_SOURCE, eventManager)
        {
        }

        /// <summary>
        /// Receives a configuration or test command for an event source from the Assigner.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Value types other than these two are ignored.
            if (e is ConfigureEventSourceValueEventArgs)
            {
                ConfigureEventSourceValueEventArgs args = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(args.UniqueId, args.SourceUniqueId, args);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                TestEventSourceValueEventArgs args = e as TestEventSourceValueEventArgs;
                // A test passes only the on/off state, not any settings.
                m_eventManager.ReplaceMethod(args.UniqueId, args.SourceUniqueId, args.On);
            }
        }
	}
}
