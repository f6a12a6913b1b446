/*
 * Routes configuration and test commands that arrive at an event-source display on to the event
 * manager. Input checks the runtime type of the incoming args. A configure command passes its
 * unique ID, source unique ID and the args themselves to ConfigureEventSource. A test command
 * passes the same two IDs and its On flag to PrintDeployment.
 */
using System;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;


namespace EventManagement
{
    internal class EventSourceDisplay : EventManagerAssignerFunction
    {
        #region Constructor
        /// <summary>
        /// The display kind is fixed to DisplayAs.EventSource, and every other argument goes
        /// unchanged to the base.
        /// </summary>
        public EventSourceDisplay(string name, AssignerRegularity regularity, int displayNumber, int eventRoutingId, EventManager eventManager)
            : base(name, regularity, displayNumber, eventRoutingId, DisplayAs.EventSource, eventManager)
        {
        }
        #endregion Constructor
        #region Protected Methods
        /// <summary>
        /// Handles configuration commands received from the PathNumberMapViewer
        /// </summary>
        /// <param name="e">EventArgs containing command data</param>
        protected override void Input(ValueEventArgs e)
        {
            if (e is ConfigureEventSourceValueEventArgs)
            {
                ConfigureEventSourceValueEventArgs configureEventSourceHandler = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(configureEventSourceHandler.UniqueId, configureEventSourceHandler.SourceUniqueId, configureEventSourceHandler);
            }

            // This is a separate if rather than an else-if, so both checks always run, and args of
            // any other type match neither and are ignored.
            if (e is TestEventSourceValueEventArgs)
            {
                TestEventSourceValueEventArgs testEventSourceHandler = e as TestEventSourceValueEventArgs;
                m_eventManager.PrintDeployment(testEventSourceHandler.UniqueId, testEventSourceHandler.SourceUniqueId, testEventSourceHandler.On);
            }
        }
        #endregion Protected Methods
    }
}
