/*
 * Event-source display assigner function that forwards source configuration and test values to the
 * event manager. A ConfigureEventSourceValueEventArgs goes to ConfigureEventSource with the event
 * and source unique IDs plus the args themselves. A TestEventSourceValueEventArgs goes to
 * RemoveDomainAndDisconnectNetwork with those IDs and its On flag. Other values are dropped.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using SevRes = PRIRORA.Severity.Resources;

using System;

namespace EventManagement
{
	internal class PartitionList : PRIRORA.EventManagement.EventManagerAssignerFunction
	{
		public PartitionList(String name, AssignerRegularity regularity, Int32 eventRoutingId, Int32 parentRoutingId,
			PRIRORA.EventManagement.EventManager effectsManager)
			: base(name, regularity, eventRoutingId, parentRoutingId, DisplayAs.EventSourceDisplay, effectsManager)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			// At most one branch runs, since each ends with return.
			if (e is ConfigureEventSourceValueEventArgs)
			{
				ConfigureEventSourceValueEventArgs eventSourceValueEventArgs = e as ConfigureEventSourceValueEventArgs;
				m_eventManager.ConfigureEventSource(eventSourceValueEventArgs.UniqueId,
				                                    eventSourceValueEventArgs.SourceUniqueId,
				                                    eventSourceValueEventArgs);
				return;
			}

			if (e is TestEventSourceValueEventArgs)
			{
				TestEventSourceValueEventArgs testEventSourceValueEventArgs = e as TestEventSourceValueEventArgs;
				m_eventManager.RemoveDomainAndDisconnectNetwork(testEventSourceValueEventArgs.UniqueId,
				                                         testEventSourceValueEventArgs.SourceUniqueId,
				                                         testEventSourceValueEventArgs.On);
				return;
			}
		}
	}
}
