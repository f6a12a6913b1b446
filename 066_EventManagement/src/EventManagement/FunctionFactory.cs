/*
 * Turns incoming MIDI messages into an on/off event status by comparing each one with a configured
 * message. Build creates a MIDI signal destination for the parent routing id, subscribes to its
 * detected messages and registers it in the local trigger IO registry under the Logic sub-host and
 * this event's routing id. Every detected message sets CurrentStatus to True or False depending on
 * whether it matches. The message and the any-channel flag come from a FormSite memento or from
 * settings event args, and are written back the same way.
 */
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace EventManagement
{
	internal class FunctionFactory : EventSourceHost
	{
		private MidiSignalDest m_trigger;
		private MidiMessage m_message;
		/// <summary>
		/// When true, matching ignores the MIDI channel; defaults to true.
		/// </summary>
		private bool m_anyChannel;

		public FunctionFactory( int eventRoutingId, int parentRoutingId )
			: base( eventRoutingId, parentRoutingId )
		{
			m_anyChannel = true;
		}

		public override IRoutable GetRoutable()
		{
			return m_trigger;
		}

		#region Implementation of IEventSettingsHost

		public override void Build()
		{
			// Tearing down first stops a repeated Build from leaving an older destination
			// registered and subscribed.
			Destroy();

			base.Build();

			m_trigger = new MidiSignalDest( m_parentRoutingId );
			m_trigger.DetectedMessage += OnDetectedMessage;

			var ioRegistry = LocalTriggerIORegistry.Instance;
			var ioRange = new TriggerSlotIORange( SubHostID.Logic, m_eventRoutingId )
			{
				Dests = new ITriggerSignalDest[] { m_trigger }
			};
			ioRegistry.RegisterRange( ioRange );
		}

		public override void Destroy()
		{
			if( m_trigger != null )
			{
				var ioRegistry = LocalTriggerIORegistry.Instance;
				// An equivalent range is rebuilt from the same sub-host, routing id and
				// destination so the registry can deregister what Build registered.
				var ioRange = new TriggerSlotIORange( SubHostID.Logic, m_eventRoutingId )
				{
					Dests = new ITriggerSignalDest[] { m_trigger }
				};
				ioRegistry.DeregisterRange( ioRange );
				m_trigger.DetectedMessage -= OnDetectedMessage;
			}

			base.Destroy();
		}

		private bool IsMatchingMessage( MidiMessage candidatemessage )
		{
			// Check validity
			if( candidatemessage != null )
			{
				// A null candidate never matches. With any-channel on and a configured message,
				// only the channel is disregarded; otherwise the message must compare equal, with
				// CompareTo returning 0.
				if( m_anyChannel && m_message != null )
				{
					return candidatemessage.SameMessageAnyChannel( m_message );
				}
				else
				{
					return ( candidatemessage.CompareTo( m_message ) == 0 );
				}
			}
			return false;
		}

		private void OnDetectedMessage( object sender, MidiInputEventArgs e )
		{
			// Every message sets the status, so a non-matching message turns the event off as well
			// as a matching one turning it on.
			CurrentStatus = IsMatchingMessage( e.Data as MidiMessage ) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
		}

		public override void InvokeTest( bool on )
		{
			if( !on )
			{
				CurrentStatus = BoolValueEventArgs.False;
				return;
			}
			// The test sends the configured message itself, so switching on drives the event on
			// unless the message is unset.
			var args = new MidiInputEventArgs( m_message );
			OnDetectedMessage( m_trigger, args );
		}

		#endregion

		public override void ConfigureFromMemento( EventModuleHostMemento memento, Event owner )
		{
			// check we have the right type of Memento.
			var eventSource = memento as FormSite;
			if( eventSource != null )
			{
				// Message and any-channel flag are both replaced only for a FormSite memento;
				// other memento types are ignored.
				m_message = eventSource.JoinXmlFile;
				m_anyChannel = eventSource.UpdateMenu;
			}
		}

		public override void ConfigureFromEventArgs( EventModuleSettingsValueEventArgs args )
		{
			// check we have the right type of EventArgs.
			var midiEvent = args as MidiEventSourceSettingsValueEventArgs;
			if( midiEvent != null )
			{
				m_message = midiEvent.Message;
				m_anyChannel = midiEvent.RespondToAllChannels;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new FormSite( m_eventRoutingId, m_parentRoutingId, m_message, m_anyChannel );
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			var args = new MidiEventSourceSettingsValueEventArgs( m_eventRoutingId, m_parentRoutingId, m_message, m_anyChannel );
			return args;
		}

		/// <summary>
		/// Protobuf memento storing the MIDI message as member 1 and the any-channel flag as member
		/// 2.
		/// </summary>
		[ProtoContract]
		public class FormSite : EventSourceHostMemento
		{
			[ProtoMember( 1 )] readonly MidiMessage m_message;
			[ProtoMember( 2 )] readonly bool m_anyChannel;

			public FormSite()
			{ }

			public FormSite( int eventRoutingId, int parentRoutingId, MidiMessage message, bool anyChannel )
				: base( eventRoutingId, parentRoutingId )
			{
				m_message = message;
				m_anyChannel = anyChannel;
			}

			public MidiMessage JoinXmlFile
			{
				get { return m_message; }
			}

			public bool UpdateMenu
			{
				get { return m_anyChannel; }
			}
		}
	}
}
