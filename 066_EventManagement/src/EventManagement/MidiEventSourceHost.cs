/*
 * Sets a boolean event status from MIDI input by comparing each incoming message with a configured
 * one. Build creates a MidiSignalDest under the parent routing id, subscribes to its messages and
 * registers it with the local trigger registry under the event routing id; Destroy deregisters and
 * unsubscribes. Every detected message sets the status, true on a match and false otherwise.
 * Configuration stores only the message and the all-channels flag.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using System;
using PRIRORA.TalbeVik.InputActionLib;
using ProtoBuf;

namespace EventManagement
{
    class MidiEventSourceHost : EventSourceHost
    {
        private MidiSignalDest signalDest;
        private MidiMessage message;
        /// <summary>
        /// When true, a message matches whatever its channel; the constructor sets this to true.
        /// </summary>
        private bool respondToAllChannels;

        [ProtoContract]
        public class MidiEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// These protobuf member numbers identify the fields in stored data.
            /// </summary>
            [ProtoMember(1)]
            private readonly MidiMessage message;
            [ProtoMember(2)]
            private readonly bool respondToAllChannels;

            // Required for protobuf-net
            public MidiEventSourceHostMemento()
            {
            }

            public MidiEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                MidiMessage message, bool respondToAllChannels)
                : base(eventRoutingId, parentRoutingId)
            {
                this.message = message;
                this.respondToAllChannels = respondToAllChannels;
            }

            public MidiMessage Message
            {
                get { return message; }
            }

            public bool RespondToAllChannels
            {
                get { return respondToAllChannels; }
            }
        }

        public MidiEventSourceHost(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            respondToAllChannels = true;
        }

        public override IRoutable GetRoutable()
        {
            return signalDest;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            // The destination uses the parent routing id, while the registry entry below uses the
            // event routing id.
            signalDest = new MidiSignalDest(ParentRoutingId);

            signalDest.DetectedMessage += OnDetectedMessage;

            LocalTriggerIORegistry.Instance.RegisterRange(
                new TriggerSlotIORange(SubHostID.MemoryLocationWithCue, EventRoutingId)
                {
                    Dests = new[] { signalDest }
                });
        }

        public override void Destroy()
        {
            if (signalDest != null)
            {
                // The range is built the same way as in Build, so it matches the registration.
                LocalTriggerIORegistry.Instance.DeregisterRange(
                    new TriggerSlotIORange(SubHostID.MemoryLocationWithCue, EventRoutingId)
                    {
                        Dests = new[] { signalDest }
                    });

                signalDest.DetectedMessage -= OnDetectedMessage;
            }

            base.Destroy();
        }

        private bool MatchesMessage(MidiMessage value)
        {
            if (value != null)
            {
                // Any-channel matching applies only when a message is configured; with none, the
                // exact comparison is used even if the flag is set.
                return (respondToAllChannels && (message != null))
                    ? value.SameMessageAnyChannel(message)
                    : (value.CompareTo(message) == 0);
            }
            // Null data, or data that is not a MidiMessage, counts as no match and sets the status
            // false.
            return false;
        }

        private void OnDetectedMessage(object sender, MidiInputEventArgs e)
        {
            // Because every message sets the status, a match gives true and the next unrelated
            // message gives false again.
            CurrentStatus = MatchesMessage(e.Data as MidiMessage) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        public override void InvokeTest(bool on)
        {
            // The test sends the configured message itself, so it normally matches. A test with
            // on false switches the status off directly.
            if (!on)
            {
                CurrentStatus = BoolValueEventArgs.False;
                return;
            }
            // The test wraps the configured message itself, so it goes through the same matching
            // as real input.
            var args = new MidiInputEventArgs(message);
            OnDetectedMessage(signalDest, args);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var midiEventSourceMemento = memento as MidiEventSourceHostMemento;
            if (midiEventSourceMemento != null)
            {
                // Stored without a rebuild; the next detected message uses the new values.
                message = midiEventSourceMemento.Message;
                respondToAllChannels = midiEventSourceMemento.RespondToAllChannels;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var midiEventArgs = args as MidiEventSourceSettingsValueEventArgs;
            if ((midiEventArgs != null))
            {
                message = midiEventArgs.Message;
                respondToAllChannels = midiEventArgs.RespondToAllChannels;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new MidiEventSourceHostMemento(EventRoutingId, ParentRoutingId,
                message, respondToAllChannels);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(EventRoutingId, ParentRoutingId,
                message, respondToAllChannels);
        }
    }
}
