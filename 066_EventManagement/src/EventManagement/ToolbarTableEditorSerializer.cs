using System;

using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using ProtoBuf;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Event destination that sends one configured MIDI message through its own MidiSelriFen
    /// whenever the event fires with a true status. Its settings are the message and the
    /// send-to-all-channels flag, saved through the nested memento.
    /// </summary>
    internal class ToolbarTableEditorSerializer : EventDestinationHost
    {
        private MidiSelriFen _midiSelriFen;
        private MidiMessage _sendThisMessage;
        private bool _sendToAllChannels;

        private readonly bool _isRoutable = true;

        /// <summary>
        /// Constructor for an EventDestinationHost that uses an internal MidiSelriFen to send Midi messages
        /// (defined by <see cref="MidiMessage"/>) When it has been "fired", fires the output.
        /// </summary>
        /// <param name="parentId">The parent EventModuleHost's Id</param>
        /// <param name="eventId">The Id of the Event that this EventModuleHost was constructed as a part of.</param>
        /// <param name="debugSource"/>
        public ToolbarTableEditorSerializer(int parentId, int eventId, SeverityTraceSource debugSource)
            : base(parentId, eventId, debugSource)
        {
            // Defaults to sending on all channels until a memento or settings args say otherwise.
            _sendToAllChannels = true;
        }

        /// <summary>
        /// The name of the type to use in TraceEvents 
        /// </summary>
        protected override string DebugTracableTypeName
        {
            get
            {
                return "MidiOutputEventDestinationHost";
            }
        }

        /// <summary>
        /// True because an event destination of this type has an internal MidiSelriFen that can be bound.
        /// </summary>
        public override bool IsRoutable
        {
            get
            {
                return _isRoutable;
            }
        }

        /// <summary>
        /// Get the <see cref="IRoutable"/> internally used by this EventDestinationHost.
        /// </summary>
        /// <returns></returns>
        public override IRoutable GetRoutable()
        {
            return _midiSelriFen;
        }

        /// <summary>
        /// Initalizes the local resources needed by an EventDestinationHost
        /// </summary>
        public override void Build()
        {
            // Destroy runs first so a repeated Build deregisters the previous selrifen before
            // a new one replaces it. Without this, the old range would stay in the registry.
            Destroy();

            base.Build();

            //Setup the selrifen...
            _midiSelriFen = new MidiSelriFen(m_parentRoutingId);
            //Register this with the local IO registry.
            LocalTriggerIORegistry instance = LocalTriggerIORegistry.Instance;
            // The range is keyed by the event routing id. Destroy rebuilds an identical range so
            // that DeregisterRange removes exactly what was registered here.
            var triggerSlotIORange = new TriggerSlotIORange(SubHostID.EventModuleHost, m_eventRoutingId);
            {
                triggerSlotIORange.Sources = new MidiSelriFen[] {_midiSelriFen};
            }
            instance.RegisterRange(triggerSlotIORange);
        }

        /// <summary>
        /// Removes the local resources used by <see cref="Build"/>
        /// </summary>
        public override void Destroy()
        {
            // A null selrifen means none is registered, so there is nothing to deregister.
            // base.Destroy still runs in that case.
            if (_midiSelriFen != null)
            {
                //Deregister this with the local IO registry.
                LocalTriggerIORegistry instance = LocalTriggerIORegistry.Instance;
                var triggerSlotIORange = new TriggerSlotIORange(SubHostID.EventModuleHost, m_eventRoutingId);
                {
                    triggerSlotIORange.Sources = new MidiSelriFen[] {_midiSelriFen};
                }
                instance.DeregisterRange(triggerSlotIORange);
                _midiSelriFen = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Sends the Midi message <see cref="_sendThisMessage"/>
        /// </summary>
        protected override void Fire()
        {
            //Checking the status type for safety.
            if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
            {
                // The message is sent only on a true BoolValueEventArgs status. A pulse status,
                // another status type or false sends nothing.
                var args = new MidiOutputActionEventArgs(_sendThisMessage, true, true, _sendToAllChannels);
                // Sends nothing unless built, since the selrifen exists only between
                // Build and Destroy.
                _midiSelriFen?.GenerateOutput(args);
            }
        }

        /// <summary>
        /// Build the module according to a serialized set of data.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            // Mementos of other types are ignored and leave the current settings unchanged. Only
            // this path marks the module as created from file.
            var midiMemento = memento as StreamSiteEditorSerializer;

            if (midiMemento != null)
            {
                _sendThisMessage = midiMemento.BatchBuildPage;
                _sendToAllChannels = midiMemento.CloseXmlFile;
                CreationType = ModuleCreationType.File;
            }
        }

        /// <summary>
        /// Build the module according to <see cref="EventModuleSettingsValueEventArgs"/>.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Base configuration runs first. Settings args of the wrong type then leave the
            // message and the channel flag as they were.
            base.ConfigureFromEventArgs(args, owner);

            var settingsValueEventArgs = args as MidiEventDestinationSettingsValueEventArgs;

            if (settingsValueEventArgs != null)
            {
                _sendThisMessage = settingsValueEventArgs.Message;
                _sendToAllChannels = settingsValueEventArgs.SendToAllChannels;
            }
        }

        /// <summary>
        /// Builds the Module according to <see cref="EventModuleSettingsValueEventArgs"/>, setting the creation type when it is known.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        /// <param name="creationType"></param>
        public void DetachMenuItem(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType)
        {
            // Unknown leaves the existing CreationType in place, so callers that don't know the
            // origin don't overwrite it.
            if (creationType != ModuleCreationType.Unknown)
            {
                CreationType = creationType;
            }

            ConfigureFromEventArgs(args, owner);
        }

        /// <summary>
        /// Creates a serializable memento of the Module
        /// </summary>
        /// <returns></returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // The memento holds only the message and the channel flag. The selrifen is
            // recreated by Build and is never saved.
            return new StreamSiteEditorSerializer(m_eventRoutingId, m_parentRoutingId, _sendThisMessage, _sendToAllChannels);
        }

        /// <summary>
        /// Collate the settings from the EventModuleHost into an EventModuleSettingsValueEventArgs
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool,
                                                                    _sendThisMessage, _sendToAllChannels, CreationType);
        }

        /// <summary>
        /// Serializable memento containing all fields which need to be stored / transferred
        /// for an MidiOutputEventDestinationHost
        /// </summary>
        [ProtoContract]
        public class StreamSiteEditorSerializer : EventDestinationHostMemento
        {
            /// <summary>
            /// The Midi message that this MidiOutputEventDestinationHost was configured to send
            /// </summary>
            [ProtoMember(1)]
            private readonly MidiMessage _message;

            /// <summary>
            /// The field numbers 1 and 2 form the stored format. Renumbering or reusing them breaks
            /// data saved earlier.
            /// </summary>
            [ProtoMember(2)]
            private readonly bool _sendToAllChannels;

            /// <summary>
            /// A parameterless constructor is needed so protobuf-net can create the memento when
            /// reading it back.
            /// </summary>
            public StreamSiteEditorSerializer()
            {
            }

            /// <summary>
            /// StreamSiteEditorSerializer constructor.
            /// </summary>
            /// <param name="eventRoutingId"></param>
            /// <param name="parentRoutingId"></param>
            /// <param name="message">The Midi message that this MidiOutputEventDestinationHost was configured to send</param>
            /// <param name="sendToAllChannels"></param>
            public StreamSiteEditorSerializer(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels)
                : base(eventRoutingId, parentRoutingId)
            {
                _message = message;
                _sendToAllChannels = sendToAllChannels;
            }

            /// <summary>
            /// The Midi message that this MidiOutputEventDestinationHost was configured to send
            /// </summary>
            public MidiMessage BatchBuildPage
            {
                get
                {
                    return _message;
                }
            }


            public bool CloseXmlFile
            {
                get
                {
                    return _sendToAllChannels;
                }
            }
        }
    }
}
