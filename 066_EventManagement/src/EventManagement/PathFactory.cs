/*
 * Emits a MIDI message when the trigger status turns true, through a MidiSelriFen source that
 * Build creates and registers as the single source of this event's logic-trigger range.
 * GetRoutable exposes that source, so it returns null before Build and after Destroy. The message
 * and the send-to-all-channels flag come from a FunctionSite memento or MIDI settings event args
 * and go back out the same way; configuring does not call Build.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.MidiIO;
using PRIRORA.ConsoleIO;

namespace EventManagement
{
	/// <summary>
	/// The actions to take when a(n) trigger is pressed
	/// </summary>
	internal class PathFactory : EventDestinationHost
	{
		/// <summary>
		/// The source the midi event is generated on
		/// </summary>
		private MidiSelriFen m_selriFen;

		/// <summary>
		/// What to seed the midi event with
		/// </summary>
		private MidiMessage m_message;

		/// <summary>
		/// Whether or not to send the midi event to all channels
		/// </summary>
		private bool m_sendToAllChannels;

		/// <summary>
		/// Sending to all channels is the default until configuration changes it; the message stays
		/// unset until configured.
		/// </summary>
		public PathFactory(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			m_sendToAllChannels = true;
		}

		public override IRoutable GetRoutable()
		{
			return m_selriFen;
		}

		public override void Build()
		{
			Destroy();

			base.Build();

			// The source takes the parent routing id, while the range that registers it is keyed
			// by the logic-trigger sub-host and this event's routing id.
			m_selriFen = new MidiSelriFen(m_parentRoutingId);

			LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.LogicTrigger, m_eventRoutingId)
			{
				Sources = new MidiSelriFen[] { m_selriFen }
			});
		}

		public override void Destroy()
		{
			// The reference is cleared after deregistration and replaced by the next Build.
			if (m_selriFen != null)
			{
				// The range given here is built the same way as in Build, with the same key and
				// source.
				LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.LogicTrigger, m_eventRoutingId)
				{
					Sources = new MidiSelriFen[] { m_selriFen }
				});
				m_selriFen = null;
			}

			base.Destroy();
		}

		/// <summary>
		/// Called when the trigger receives an indication to, well, fire!
		/// </summary>
		protected override void Fire()
		{
			// Only a true BoolValueEventArgs status sends; a false status or any other status type
			// sends nothing.
			if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
			{
				MidiOutputActionEventArgs eventArgs = new MidiOutputActionEventArgs(m_message, true, true, m_sendToAllChannels);

				// The null-conditional call skips output when Build has not run or Destroy has
				// cleared the source.
				m_selriFen?.GenerateOutput(eventArgs);
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			FunctionSite memento1 = memento as FunctionSite;

			if (memento1 != null)
			{
				m_message = memento1.Message;
				m_sendToAllChannels = memento1.SendToAllChannels;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
		{
			MidiEventDestinationSettingsValueEventArgs eventArgs = args as MidiEventDestinationSettingsValueEventArgs;

			if (eventArgs != null)
			{
				m_message = eventArgs.Message;
				m_sendToAllChannels = eventArgs.SendToAllChannels;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new FunctionSite(m_eventRoutingId, m_parentRoutingId, m_message, m_sendToAllChannels);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_message,
				m_sendToAllChannels);
		}

		/// <summary>
		/// Protobuf contract holding only the message and the flag; the routing ids are passed to
		/// the base memento.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class FunctionSite : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly MidiMessage m_message;

			[ProtoBuf.ProtoMember(2)] private readonly bool m_sendToAllChannels;

			public FunctionSite()
			{
			}

			public FunctionSite(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels)
				: base(eventRoutingId, parentRoutingId)
			{
				m_message = message;
				m_sendToAllChannels = sendToAllChannels;
			}

			public MidiMessage Message
			{
				get { return m_message; }
			}

			public bool SendToAllChannels
			{
				get { return m_sendToAllChannels; }
			}
		}
	}
}
