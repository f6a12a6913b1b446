/*
 * Defines an assigner function shown as an event display; it adds nothing to its base class beyond
 * passing DisplayAs.EVENT_DISPLAY and the constructor arguments through.
 */
using System;

using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
	internal class EventDisplay : EventManagerAssignerFunction
	{
		private static readonly SeverityTraceSource sLogger = new SeverityTraceSource("EventDisplay");

        public EventDisplay(String name,
                                            AssignerRegularity regularity,
                                            int moduleId,
                                            int portNumber,
                                            EventManager eventManager) :
            base(name, regularity, moduleId, portNumber, DisplayAs.EVENT_DISPLAY, eventManager)
        {
        }
	}
}
