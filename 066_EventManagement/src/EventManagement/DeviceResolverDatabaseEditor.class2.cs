/*
 * Routes configuration and test commands that arrive at an event-destination display on to the
 * event manager. Input checks the runtime type of the incoming args. A configure command passes
 * its unique ID, destination unique ID and the args themselves to ConfigureEventDestination. A
 * test command passes the same two IDs and its On flag to PrintDisk. Args of any other type cause
 * no call.
 */
using System;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class EventDestinationDisplay : EventManagerAssignerFunction
    {
        #region Private Members
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDestinationDisplay");
        #endregion Private Members
        #region Constructor
        /// <summary>
        /// The display kind is fixed to DisplayAs.EventDestination, and every other argument goes
        /// unchanged to the base.
        /// </summary>
        public EventDestinationDisplay(string name, AssignerRegularity regularity, int displayNumber, int eventRoutingId, EventManager eventManager)
            : base(name, regularity, displayNumber, eventRoutingId, DisplayAs.EventDestination, eventManager)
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
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs configureEventDestinationHandler = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(configureEventDestinationHandler.UniqueId, configureEventDestinationHandler.DestinationUniqueId, configureEventDestinationHandler);
            }

            // The two type checks are independent ifs, so each incoming args object is tested
            // against both types in turn.
            if (e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs testEventDestinationHandler = e as TestEventDestinationValueEventArgs;
                m_eventManager.PrintDisk(testEventDestinationHandler.UniqueId, testEventDestinationHandler.DestinationUniqueId, testEventDestinationHandler.On);
            }
        }
        #endregion Protected Methods
    }
}
