/*
 * Sends a configured MIDI message through a MidiSelriFen whenever the Event's status becomes true.
 * Build creates the selrifen and registers it as the source of a trigger-slot range keyed by the
 * Event's routing id, and Destroy deregisters a matching range and drops the selrifen. The message
 * and the all-channels flag come from either a memento or settings event args. CreateMemento and
 * CollateEventArgs hand the same values back out. Fire is reached from the base class's
 * status-change handling or from InvokeTest, and it sends only while the host is built.
 */
using System;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.Events;
using OutputActionArgs = PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs;
using MidiMessage = PRIRORA.NetworkTypes.MidiLib.MidiMessage;

namespace EventManagement
{
    /// <summary>
    /// Class that fires a MIDI message when a Event's status changes
    /// </summary>
    class MidiOutputEventDestinationHost : EventDestinationHost
    {
        /// <summary>
        /// Protobuf snapshot that adds the message and the all-channels flag to the base routing
        /// ids. It is registered as subtype 103 of EventDestinationHostMemento, and tags 1 and 2
        /// identify its fields in stored data, so renumbering them changes how saved mementos are
        /// read.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class MidiOutputEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly MidiMessage m_message;

            [ProtoBuf.ProtoMember(2)]
            private readonly bool m_sendToAllChannels;

            /// <summary>
            /// The parameterless constructor lets the serializer create the instance before it
            /// fills the readonly fields.
            /// </summary>
            public MidiOutputEventDestinationHostMemento() { }

            public MidiOutputEventDestinationHostMemento(int eventRoutingId, int destinationRoutingId, MidiMessage message, bool sendToAllChannels)
                : base(eventRoutingId, destinationRoutingId)
            {
                m_message = message;
                m_sendToAllChannels = sendToAllChannels;
            }

            public MidiMessage Message
            {
                get
                {
                    return m_message;
                }
            }

            public bool SendToAllChannels
            {
                get
                {
                    return m_sendToAllChannels;
                }
            }
        }

        private MidiSelriFen m_selriFen;

        /// <summary>
        /// This is the message sent on each true status. Only ConfigureFromMemento and
        /// ConfigureFromEventArgs set it.
        /// </summary>
        private MidiMessage m_message;

        private bool m_sendToAllChannels;

        /// <summary>
        /// Always true, so the routing engine always asks this host for its selrifen.
        /// </summary>
        private readonly bool m_isRoutable = true;

        public MidiOutputEventDestinationHost(int eventRoutingId, int destinationRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, destinationRoutingId, traceSource)
        {
            // Until configuration says otherwise, a new host sends on all channels.
            m_sendToAllChannels = true;
        }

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
                return m_isRoutable;
            }
        }

        public override PRIRORA.RoutingEngine.IO.IRoutable GetRoutable()
        {
            // Null before Build has run and after Destroy.
            return m_selriFen;
        }

        public override void Build()
        {
            // Destroy first so a rebuild deregisters the previous selrifen before a new one
            // replaces it, avoiding two registered ranges for the same Event.
            Destroy();
            base.Build();
            // The selrifen is keyed by this destination's routing id, while the registered
            // range is keyed by the Event's routing id.
            m_selriFen = new MidiSelriFen(m_parentRoutingId);
            // Destroy builds a range with the same sub-host id, Event routing id and source object
            // in order to deregister it, so any change to this range has to be mirrored there.
            var item = new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.Event, m_eventRoutingId)
            {
                Sources = new[] { m_selriFen }
            };
            PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.RegisterRange(item);
        }

        public override void Destroy()
        {
            // Because of this check, Destroy does nothing before the first Build or on a repeated
            // call, which also lets Build call it unconditionally.
            if (m_selriFen != null)
            {
                PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.DeregisterRange(new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.Event, m_eventRoutingId)
                {
                    Sources = new[] { m_selriFen }
                });
                m_selriFen = null;
            }
            base.Destroy();
        }

        protected override void Fire(System.EventArgs forceStatusArgs = null)
        {
            // A forced status from InvokeTest takes precedence over the stored one. Any status
            // that is not a BoolValueEventArgs holding true sends nothing, for example false or
            // the initial EventArgs.Empty.
            var boolValue = (forceStatusArgs ?? CurrentStatus) as PRIRORA.NetworkTypes.BoolValueEventArgs;
            if ((boolValue != null) && boolValue.BoolValue)
            {
                // The two literal true flags are the same on every send, so only the message and
                // the channel flag vary between configurations.
                OutputActionArgs outputActionArgs = new OutputActionArgs(m_message, true, true, m_sendToAllChannels);
                // Sends nothing unless built, since m_selriFen exists only between Build and Destroy.
                m_selriFen?.GenerateOutput(outputActionArgs);
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // A memento of any other type is ignored and leaves the current settings unchanged.
            var midiHostMemento = memento as MidiOutputEventDestinationHostMemento;
            if (midiHostMemento != null)
            {
                m_message = midiHostMemento.Message;
                m_sendToAllChannels = midiHostMemento.SendToAllChannels;
                // Only a matching memento marks the host as created from a memento.
                CreationType = PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Memento;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // The base call writes the enabled flag to the Event's destination entry before the
            // MIDI-specific fields are read. Args of another type still pass through the base but
            // leave the message and flag unchanged.
            base.ConfigureFromEventArgs(args, owner);
            var eventArgs = args as MidiEventDestinationSettingsValueEventArgs;
            if (eventArgs != null)
            {
                m_message = eventArgs.Message;
                m_sendToAllChannels = eventArgs.SendToAllChannels;
            }
        }

        public void Reconfigure(EventModuleSettingsValueEventArgs args, Event owner, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType creationType)
        {
            // Passing Unknown keeps the current CreationType. Any other value replaces it before
            // the settings are applied.
            if (creationType != PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown)
            {
                CreationType = creationType;
            }
            ConfigureFromEventArgs(args, owner);
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The destination routing id of the snapshot is m_parentRoutingId, which matches the
            // constructor's destinationRoutingId.
            return new MidiOutputEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_message, m_sendToAllChannels);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Besides the MIDI fields, the args carry the looked-up enabled state, the bool form
            // of the current status and the creation type.
            return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_message, m_sendToAllChannels, CreationType);
        }
    }
}
