/*
 * Sends a fixed MIDI message whenever the event's state is true. Build registers a new selrifen as
 * the single source of a Destination_Rule trigger range for this event's routing id, and Destroy
 * deregisters a matching range and clears the source. The message and the all-channels flag come
 * from a memento or settings args. Neither configure method rebuilds, so the new values take
 * effect at the next Fire. Both values are serialized under proto tags 1 and 2.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
	/// <summary>
	/// Sends the configured MIDI message through its own registered selrifen whenever the
	/// state turns true.
	/// </summary>
	internal class MidiEventDestinationHost : EventDestinationHost
	{
		private MidiSelriFen m_source;
		private MidiMessage m_message;
		private bool m_sendToAllChannels;

		public MidiEventDestinationHost(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			// Sending to all channels is on until a memento or settings args set it.
			m_sendToAllChannels = true;
		}

		public override IRoutable GetRoutable()
		{
			return m_source;
		}

		public override void Build()
		{
			Destroy();
			base.Build();
			m_source = new MidiSelriFen(m_parentRoutingId);
			LocalTriggerIORegistry instance = LocalTriggerIORegistry.Instance;
			TriggerSlotIORange triggerSlotIORange = new TriggerSlotIORange(SubHostID.Destination_Rule, m_eventRoutingId);
			MidiSelriFen[] sources = new MidiSelriFen[1] { m_source };
			triggerSlotIORange.Sources = sources;
			instance.RegisterRange(triggerSlotIORange);
		}

		public override void Destroy()
		{
			if (m_source != null)
			{
				LocalTriggerIORegistry instance = LocalTriggerIORegistry.Instance;
				TriggerSlotIORange triggerSlotIORange = new TriggerSlotIORange(SubHostID.Destination_Rule, m_eventRoutingId);
				MidiSelriFen[] sources = new MidiSelriFen[1] { m_source };
				triggerSlotIORange.Sources = sources;
				instance.DeregisterRange(triggerSlotIORange);
				m_source = null;
			}
			base.Destroy();
		}

		protected override void Fire()
		{
			// Only a boolean status that is true sends; false and statuses that are not boolean
			// send nothing.
			if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
			{
				MidiOutputActionEventArgs outputAction = new MidiOutputActionEventArgs(m_message, true, true, m_sendToAllChannels);
				// Before Build or after Destroy the source is null and the output is skipped.
				m_source?.GenerateOutput(outputAction);
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			MidiEventDestinationHostMemento midiMemento = memento as MidiEventDestinationHostMemento;
			if (midiMemento != null)
			{
				m_message = midiMemento.Message;
				m_sendToAllChannels = midiMemento.SendToAllChannels;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			MidiEventDestinationSettingsValueEventArgs midiEventDestinationSettingsValueEventArgs = args as MidiEventDestinationSettingsValueEventArgs;
			if (midiEventDestinationSettingsValueEventArgs != null)
			{
				m_message = midiEventDestinationSettingsValueEventArgs.Message;
				m_sendToAllChannels = midiEventDestinationSettingsValueEventArgs.SendToAllChannels;
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new MidiEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_message, m_sendToAllChannels);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_message, m_sendToAllChannels);
		}

		[ProtoBuf.ProtoContract]
		public class MidiEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			private readonly MidiMessage m_message;
			[ProtoBuf.ProtoMember(2)]
			private readonly bool m_sendToAllChannels;

			public MidiMessage Message => m_message;

			public bool SendToAllChannels => m_sendToAllChannels;

			public MidiEventDestinationHostMemento()
			{
			}

			public MidiEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels)
				: base(eventRoutingId, parentRoutingId)
			{
				m_message = message;
				m_sendToAllChannels = sendToAllChannels;
			}
		}
	}
}
