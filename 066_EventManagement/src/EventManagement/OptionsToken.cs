/*
 * Acts as an event destination that sends one configured MIDI message through a MIDI source it
 * owns whenever its driving status becomes true. Build tears down any previous source, creates a
 * fresh one for the parent routing id and registers it with the local trigger registry under this
 * event's routing id. Destroy deregisters the source and drops it. The message and the
 * all-channels flag come from a saved ActionList memento or from settings event args, and are
 * exported the same two ways, so the configuration round-trips between saved data and settings.
 */
using PRIRORA.RoutingEngine.IO;
using PRIRORA.MidiIO;
using PRIRORA.EventManagement;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace EventManagement
{
    /// <summary>
    /// Event destination that sends the configured MIDI message through its own selrifen.
    /// </summary>
    class OptionsToken : EventDestinationHost
    {
        /// <summary>
        /// Created by Build and cleared by Destroy, so it is null before the first Build and after
        /// Destroy, and GetRoutable then returns null.
        /// </summary>
        private MidiSelriFen midiSource;
        /// <summary>
        /// Null until a memento or settings args supply it. It is read when Fire runs, so
        /// reconfiguring changes the next output without a rebuild.
        /// </summary>
        private MidiMessage message;
        private bool sendToAllChannels;

        public OptionsToken(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            // Default used until configuration arrives; both configure methods overwrite it.
            sendToAllChannels = true;
        }

        public override IRoutable GetRoutable()
        {
            return midiSource;
        }
        public override void Build()
        {
            // Calling Destroy first deregisters any earlier source, so repeated Build calls never
            // leave two registrations for the same event routing id.
            Destroy();      // clean up anything that might have been previously formed.

            base.Build();
            midiSource = new MidiSelriFen(m_parentRoutingId);
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(Application.Identity, m_eventRoutingId) { Sources = new [] { midiSource } });
        }
        public override void Destroy()
        {
            if (midiSource != null)
            {
                // A new range is built carrying the same identity, event routing id and source
                // that Build registered.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(Application.Identity, m_eventRoutingId) { Sources = new [] { midiSource } });
                // Nulling the field makes a second Destroy a no-op and stops Fire from sending.
                midiSource = null;
            }
            base.Destroy();
        }
        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs)                // make sure its a Bool as we should be driven by a Control Value Update
            {
                bool    status = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // Only a true status sends; a false status, such as a control release, produces no
                // MIDI output.
                if (status)
                {
                    var midiOutputActionSettings = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);
                    // The null-conditional call silently skips output when Build has not run or
                    // Destroy already has.
                    midiSource?.GenerateOutput(midiOutputActionSettings);
                }
            }
        }
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // Other memento types are ignored and the current settings stay as they are. No
            // rebuild is needed because the source does not depend on these values.
            ActionList remoteDestinationMemento = memento as ActionList;
            if (remoteDestinationMemento != null)
            {
                message = remoteDestinationMemento.Message;
                sendToAllChannels = remoteDestinationMemento.SendToAllChannels;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            MidiEventDestinationSettingsValueEventArgs remoteDestinationArgs = args as MidiEventDestinationSettingsValueEventArgs;
            if (remoteDestinationArgs != null)
            {
                message = remoteDestinationArgs.Message;
                sendToAllChannels = remoteDestinationArgs.SendToAllChannels;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new ActionList(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            MidiEventDestinationSettingsValueEventArgs newArgs = new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
            return newArgs;
        }

        /// <summary>
        /// Protobuf contract for saving the configuration. The parameterless constructor serves
        /// deserialization. Member numbers 1 and 2 identify the fields in saved data, so
        /// renumbering them breaks loading of existing saves.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ActionList : EventDestinationHostMemento
        {
            public ActionList() { }
            public ActionList(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels)
                : base(eventRoutingId, parentRoutingId)
            {
                this.message = message;
                this.sendToAllChannels = sendToAllChannels;
            }
            public MidiMessage Message
            {
                get { return message; }
            }
            public bool SendToAllChannels
            {
                get { return sendToAllChannels; }
            }

            [ProtoBuf.ProtoMember(1)]
            private readonly MidiMessage message;
            [ProtoBuf.ProtoMember(2)]
            private readonly bool sendToAllChannels;
        }
    }
}
