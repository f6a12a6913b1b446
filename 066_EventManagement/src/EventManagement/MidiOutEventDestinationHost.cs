using System;
using PRIRORA.NetworkTypes;


using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.ConsoleIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.EventManagement;
using PRIRORA.Severity;

namespace EventManagement
{
	/// <summary>
	/// This class represents a MIDI Output event destination processor. 
	/// </summary>
	class MidiOutEventDestinationHost : EventDestinationHost
	{
		/// <summary>
		/// The Source that this MidiOutEventDestinationHost trigger is applied to
		/// </summary>
		private MidiSelriFen midiSource;
		/// <summary>
		/// The MIDI Message that needs to be triggered
		/// </summary>
		private MidiMessage message;
		/// <summary>
		/// identifies whether the MIDI message should be sent on all MIDI channels
		/// </summary>
		private bool sendToAllChannels = true;
		/// <summary>
		/// Variable to determine if we are routable.
		/// </summary>
		private readonly bool routable = true;

		public MidiOutEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) :
			base(eventRoutingId, parentRoutingId, traceSource)
		{
		}

		/// <summary>
		/// Gets whether we are a routable object.
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				return routable;
			}
		}

		/// <summary>
		/// Retrieves the routable object associated with this object.
		/// </summary>
		public override IRoutable GetRoutable()
		{
			return midiSource;
		}

		/// <summary>
		/// This generates a MIDI Out and sets up the event to MIDI translation for configured MidiOutEventDestinationHost
		/// </summary>
		public override void Build()
		{
			Destroy();
			base.Build();
			// A fresh MIDI source registered under this event's routing id; Build calls Destroy
			// first so any earlier one is deregistered before re-registering.
			midiSource = new MidiSelriFen(m_parentRoutingId);
            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            var sourceRange = new TriggerSlotIORange(SubHostID.Router, m_eventRoutingId);
            sourceRange.Sources = new ITriggerSelriFen[] { midiSource };
            registry.RegisterRange(sourceRange);
		}

		/// <summary>
		/// This should be called when the trigger value on the Event is fired. The triggering event will be set,
		/// and the MIDI IO  set up at build time (via Build) will be fired. 
		/// </summary>
		protected override void Fire()
		{
			// Only a true value sends the message; a false value or a non-bool status sends
			// nothing.
			if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
			{
				//build MIDI output objects and fire them
				var outArgs = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);
				midiSource?.GenerateOutput(outArgs);
			}
		}

		/// <summary>
		/// This removes the MIDI IO triggers and prepares for deletion.
		/// </summary>
		public override void Destroy()
		{
			//If there was a previous MIDI IO trigger, remove 
			if (midiSource != null)
			{
                // The range is rebuilt from this routing id and the current source so it matches
                // the range Build registered.
                LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
                var sourceRange = new TriggerSlotIORange(SubHostID.Router, m_eventRoutingId);
                sourceRange.Sources = new ITriggerSelriFen[] { midiSource };
                registry.DeregisterRange(sourceRange);
                midiSource = null;
            }
			base.Destroy();
		}

		/// <summary>
		/// Configures the object to a new Trigger Source.
		/// </summary>
		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			MidiOutEventDestinationHost.MidiOutEventDestinationHostMemento mem = memento as MidiOutEventDestinationHost.MidiOutEventDestinationHostMemento;
			if (mem != null)
			{
				message = mem.Message;
				sendToAllChannels = mem.SendToAllChannels;
				CreationType = ModuleCreationType.DefaultGpoHost;
			}
		}

		/// <summary>
		/// Configures the object based on the given settings EventArgs.
		/// </summary>
		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			var settings = args as MidiEventDestinationSettingsValueEventArgs;
			if (settings != null)
			{
				message = settings.Message;
				sendToAllChannels = settings.SendToAllChannels;
			}
		}

		/// <summary>
		/// Updates this by passing in the new EventModule settings
		/// </summary>
		/// <param name="newArgs">The new EventModule settings to apply to this EventModule</param>
		/// <param name="owner">The Event that owns the EventModule. Used to post updates to Event and the Assigner</param>
		/// <param name="newType">EventModuleHost creation type, applied unless it is unknown.</param>
		public void ChangeTemplate(EventModuleSettingsValueEventArgs newArgs, Event owner, ModuleCreationType newType)
		{
			// Unknown leaves the current creation type unchanged; any other type replaces it
			// before the settings are applied.
			if (newType != ModuleCreationType.Unknown)
			{
				CreationType = newType;
			}
			ConfigureFromEventArgs(newArgs, owner);
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new MidiOutEventDestinationHost.MidiOutEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels, CreationType);
		}

		[ProtoBuf.ProtoContract]
		public class MidiOutEventDestinationHostMemento : EventDestinationHostMemento
		{
			/// <summary>
			/// Proto member numbers define the stored format and must stay fixed for saved data to
			/// load.
			/// </summary>
			[ProtoBuf.ProtoMember(1)]
			private readonly MidiMessage message;
			[ProtoBuf.ProtoMember(2)]
			private readonly bool sendToAllChannels;

			//Empty Constructor used by ProtoBuf
			public MidiOutEventDestinationHostMemento() { }

			public MidiOutEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, MidiMessage midiMessage, bool allChannels)
				: base(eventRoutingId, parentRoutingId)
			{
				message = midiMessage;
				sendToAllChannels = allChannels;
			}

			public MidiMessage Message
			{
				get
				{
					return message;
				}
			}

			public bool SendToAllChannels
			{
				get
				{
					return sendToAllChannels;
				}
			}
		}
	}
}
