/*
 * Sends a configured MIDI message whenever the event status is true. Build registers a new
 * MidiSelriFen with LocalTriggerIORegistry under this event's routing id, and Destroy deregisters
 * it and sets it to null. Fire builds a MidiOutputActionEventArgs from the stored message and the
 * all-channels flag and passes it to that selrifen. Settings arrive by memento, event args or
 * AttachOutline, and leave by CreateMemento and CollateEventArgs. CollateEventArgs also reports
 * the module's creation type.
 */
using PRIRORA.ConsoleIO;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using System;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.EventManagement;

namespace EventManagement
{
	/// <summary>
	/// Output that sends the configured MIDI message through a registered selrifen on a true
	/// status.
	/// </summary>
	internal class NetworkListOutlineAttribute: EventDestinationHost
	{
		#region Constructors
		public NetworkListOutlineAttribute(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
				: base(eventRoutingId, parentRoutingId, traceSource)
		{
			// Until configured, messages go out with the all-channels flag set.
			sendToAllChannels = true;
		}
		#endregion

		protected override string DebugTracableTypeName
		{
			get
			{
				return "MidiOutputEventDestinationHost";
			}
		}

		public override bool IsRoutable
		{
			get
			{
				return isRoutable;
			}
		}

		public override IRoutable GetRoutable()
		{
			return sender;
		}

		public override void Build()
		{
			// Destroy runs first, so a rebuild never leaves the previous selrifen registered
			// beside the new one.
			Destroy();

			base.Build();

			sender = new MidiSelriFen(m_parentRoutingId);

			LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.ExternalSignalManagerId, m_eventRoutingId)
			{
				Sources = new MidiSelriFen[] { sender }
			});
		}

		public override void Destroy()
		{
			if (sender != null)
			{
				LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.ExternalSignalManagerId, m_eventRoutingId)
				{
					Sources = new MidiSelriFen[] { sender }
				});
				sender = null;
			}

			base.Destroy();
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			if (((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs boolValueArgs))
			{
				// A false or non-boolean status sends nothing.
				if (boolValueArgs.BoolValue)
				{
					MidiOutputActionEventArgs midiOutputActionEventArgs = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);

					// The null-conditional skips the send before Build or after Destroy, when
					// sender is null.
					sender?.GenerateOutput(midiOutputActionEventArgs);
				}
			}
		}

		#region Configuration / Settings

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			if (memento is CommandOptionsOutlineAttribute midiDestinationHostMemento)
			{
				message = midiDestinationHostMemento.DisconnectProject;
				sendToAllChannels = midiDestinationHostMemento.GenerateIcon;

				// Loading from a memento marks the module as Loaded, and CollateEventArgs reports
				// that back.
				CreationType = Display.ModuleCreationType.Loaded;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);
			if (args is MidiEventDestinationSettingsValueEventArgs midiDestinationSettingsArgs)
			{
				message = midiDestinationSettingsArgs.Message;
				sendToAllChannels = midiDestinationSettingsArgs.SendToAllChannels;
			}
		}

		public void AttachOutline(EventModuleSettingsValueEventArgs attrib, Event evt, Display.ModuleCreationType moduleCreationType)
		{
			// Active keeps the current creation type, while any other value replaces it before the
			// settings are applied.
			if (moduleCreationType != Display.ModuleCreationType.Active)
			{
				CreationType = moduleCreationType;
			}

			ConfigureFromEventArgs(attrib, evt);
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new CommandOptionsOutlineAttribute(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, message, sendToAllChannels,
					CreationType);
		}

		#endregion

		[ProtoBuf.ProtoContract]
		public class CommandOptionsOutlineAttribute: EventDestinationHostMemento
		{
			#region Data
			/// <summary>
			/// These member numbers fix the serialized layout of the message and the flag.
			/// </summary>
			[ProtoBuf.ProtoMember(1)]
			private readonly MidiMessage message;

			[ProtoBuf.ProtoMember(2)]
			private readonly bool sendToAllChannels;
			#endregion Data

			public CommandOptionsOutlineAttribute()
			{
			}

			public CommandOptionsOutlineAttribute(int eventRoutingId, int parentRoutingId, MidiMessage midiMessage, bool allChannels)
					: base (eventRoutingId, parentRoutingId)
			{
				message = midiMessage;
				sendToAllChannels = allChannels;
			}

			#region Accessors

			public MidiMessage DisconnectProject
			{
				get
				{
					return message;
				}
			}

			public bool GenerateIcon
			{
				get
				{
					return sendToAllChannels;
				}
			}

			#endregion Accessors
		}

		#region Variables
		private MidiSelriFen sender;

		private MidiMessage message;

		private bool sendToAllChannels;

		private readonly bool isRoutable = true;
		#endregion
	}
}
