/*
 * Event-destination display assigner function that hands incoming values to the event manager.
 * Input handles two argument types: a configure request is forwarded to ConfigureEventDestination
 * with its event and destination unique IDs plus the args themselves, and a test request goes to
 * NavigateServerAndDisconnectNetwork with the same IDs and its On flag. Any other value is
 * ignored.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using SevRes = PRIRORA.Severity.Resources;

using System;

namespace EventManagement
{
	internal class NetworkList : PRIRORA.EventManagement.EventManagerAssignerFunction
	{
		public NetworkList(String name, AssignerRegularity regularity, Int32 eventRoutingId, Int32 parentRoutingId,
			PRIRORA.EventManagement.EventManager effectsManager)
			: base(name, regularity, eventRoutingId, parentRoutingId, DisplayAs.EventDestinationDisplay, effectsManager)
		{
		}

		private static readonly SeverityTraceSource severitySource = new SeverityTraceSource("EventDestinationDisplay");

		protected override void Input(ValueEventArgs e)
		{
			// The type checks run in order and each handled case returns, so each input makes at
			// most one manager call.
			if (e is ConfigureEventDestinationValueEventArgs)
			{
				ConfigureEventDestinationValueEventArgs eventDestinationValueEventArgs = e as ConfigureEventDestinationValueEventArgs;
				m_eventManager.ConfigureEventDestination(eventDestinationValueEventArgs.UniqueId,
				                                         eventDestinationValueEventArgs.DestinationUniqueId,
				                                         eventDestinationValueEventArgs);
				return;
			}

			if (e is TestEventDestinationValueEventArgs)
			{
				TestEventDestinationValueEventArgs testEventDestinationValueEventArgs = e as TestEventDestinationValueEventArgs;
				m_eventManager.NavigateServerAndDisconnectNetwork(testEventDestinationValueEventArgs.UniqueId,
				                                           testEventDestinationValueEventArgs.DestinationUniqueId,
				                                           testEventDestinationValueEventArgs.On);
				return;
			}
		}
	}
}
