/*
 * Sends a configured MIDI message whenever a true boolean status arrives. Build tears down any
 * earlier state, creates a MIDI selrifen for the parent routing id and registers it in
 * LocalTriggerIORegistry under the MIDI sub-host and this event routing id. Destroy removes that
 * registration. The message and the all-channels flag come from either a memento or settings args,
 * and neither path rebuilds. CreateMemento and CollateEventArgs write the same pair back out, and
 * only the settings args also carry CreationType.
 */
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.ConsoleIO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

using PRIRORA.EventManagement;

using Display = PRIRORA.NetworkTypes.EventManagement.Display;
using MidiLib = PRIRORA.NetworkTypes.MidiLib;

namespace EventManagement
{
    /// <summary>
    /// Event action that sends a configured MIDI message through a MIDI selrifen on each true
    /// event.
    /// </summary>
    internal class DeploymentTableGroupAttribute : EventDestinationHost
    {
        /// <summary>
        /// Created in Build and handed out by GetRoutable. It is null before the first Build and
        /// after Destroy.
        /// </summary>
        MidiSelriFen midiSource = null;

        /// <summary>
        /// Message sent on each true status. It stays null until a memento or settings args supply
        /// one.
        /// </summary>
        MidiLib.MidiMessage midiMessage = null;
        /// <summary>
        /// Whether output goes to every channel. It is true unless configuration sets it otherwise.
        /// </summary>
        bool sendToAllChannels = true;

        /// <summary>
        /// Never changed, so IsRoutable always reports true.
        /// </summary>
        private readonly bool isRoutable = true;

        public DeploymentTableGroupAttribute(int destinationHostId, int eventRoutingId, SeverityTraceSource traceSource)
            : base(destinationHostId, eventRoutingId, traceSource)
        {
            sendToAllChannels = true;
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
            return midiSource;
        }

        public override void Build()
        {
            // Tears down first so that calling Build again deregisters the previous source before
            // a new one is registered. Without this, the old range would stay in the registry.
            Destroy();

            base.Build();

            midiSource = new MidiSelriFen(m_parentRoutingId);
            // The registration is keyed by the MIDI sub-host and m_eventRoutingId, with the new
            // source as its only entry.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.MIDI, m_eventRoutingId) { Sources = new ITriggerSelriFen[] { midiSource } });
        }

        public override void Destroy()
        {
            if (midiSource != null)
            {
                // Rebuilds a range with the same sub-host, id and source as the one registered in
                // Build, so the registry can match it.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.MIDI, m_eventRoutingId) { Sources = new ITriggerSelriFen[] { midiSource } });
                midiSource = null;
            }

            base.Destroy();
        }

        protected override void Fire()
        {
            // Only a true value sends, and false and non-boolean status are ignored.
            if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
            {
                MidiOutputActionEventArgs args = new MidiOutputActionEventArgs(midiMessage, true, true, sendToAllChannels);
                // The null-conditional call makes Fire a no-op before Build or after Destroy.
                midiSource?.GenerateOutput(args);
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            ActivityConverterGroupAttribute mem = memento as ActivityConverterGroupAttribute;
            if (mem != null)
            {
                midiMessage = mem.ChangeLine;
                sendToAllChannels = mem.SearchAssistant;
                // Restoring from a memento also marks the module's creation type as UrlParse, and
                // it does not call Build.
                CreationType = Display.ModuleCreationType.UrlParse;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            MidiEventDestinationSettingsValueEventArgs midiArgs = args as MidiEventDestinationSettingsValueEventArgs;
            if (midiArgs != null)
            {
                midiMessage = midiArgs.Message;
                // Unlike the memento path, this leaves CreationType untouched.
                sendToAllChannels = midiArgs.SendToAllChannels;
            }
        }

        public void ToggleConnection(EventModuleSettingsValueEventArgs settings, Event owner, Display.ModuleCreationType type)
        {
            // Passing None keeps the current creation type and still applies the settings.
            if (type != Display.ModuleCreationType.None)
            {
                CreationType = type;
            }

            ConfigureFromEventArgs(settings, owner);
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The memento stores only the message and the channel flag, so CreationType is not
            // saved in it.
            return new ActivityConverterGroupAttribute(m_eventRoutingId, m_parentRoutingId, midiMessage, sendToAllChannels);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, midiMessage, sendToAllChannels, CreationType);
        }

        /// <summary>
        /// ActivityConverterGroupAttribute MIDI destination memento.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ActivityConverterGroupAttribute : EventDestinationHostMemento
        {
            /// <summary>
            /// Protobuf field 1, exposed as ChangeLine.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly MidiLib.MidiMessage message;

            /// <summary>
            /// Protobuf field 2, exposed as SearchAssistant.
            /// </summary>
            [ProtoBuf.ProtoMember(2)]
            private readonly bool allChannels;

            public ActivityConverterGroupAttribute()
            {
            }

            public ActivityConverterGroupAttribute(int destinationHostId, int eventRoutingId,
                MidiLib.MidiMessage value, bool channelRange)
                : base(destinationHostId, eventRoutingId)
            {
                this.message = value;
                this.allChannels = channelRange;
            }

            public MidiLib.MidiMessage ChangeLine
            {
                get
                {
                    return message;
                }
            }

            public bool SearchAssistant
            {
                get
                {
                    return allChannels;
                }
            }
        }
    }
}
