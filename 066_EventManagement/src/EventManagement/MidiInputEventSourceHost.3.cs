/*
 * Turns incoming MIDI messages into an on/off source status for an event. Build creates a
 * MidiSignalDest, listens to its DetectedMessage event and registers it in the local trigger
 * registry under this host's routing id, and Destroy undoes both. Each detected message is
 * compared with the configured trigger message: a match sets the status true, and when pulse mode
 * is off a matching release message sets it false. In pulse mode a one-shot thread-pool timer
 * clears the status after s_pulseDurationMs instead. The trigger, channel mode and pulse mode are
 * loaded from a memento or settings args and written back out the same two ways.
 */
using System;
using System.Threading;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class MidiInputEventSourceHost : EventSourceHost
    {
		/// <summary>
		/// Length of a pulse in milliseconds. Every trigger in pulse mode re-arms the timer for
		/// this long, so triggers repeated within 500 ms keep the status true until 500 ms after
		/// the last one.
		/// </summary>
		private static uint s_pulseDurationMs = 500;

        private const bool k_isRoutable = true;

        private MidiSignalDest m_midiDest;
        /// <summary>
        /// Configured trigger message. While it is null, no incoming message triggers or releases.
        /// </summary>
        private MidiMessage m_message;
        /// <summary>
        /// One-shot timer that ends a pulse. It is created on the first pulse, re-armed by later
        /// ones and disposed by StopPulseTimer, always under m_timerLock because its callback runs
        /// on a thread-pool thread.
        /// </summary>
        private System.Threading.Timer m_pulseTimer;
        /// <summary>
        /// When true, the channel is not compared when matching triggers and releases.
        /// </summary>
        private bool m_respondToAllChannels;
        /// <summary>
        /// When true, the status goes false only when the pulse timer fires. When false, it stays
        /// true until a release message arrives.
        /// </summary>
        private bool m_pulseFire;
        private readonly object m_timerLock = new object();

        public MidiInputEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource) {
            m_respondToAllChannels = true;
            m_pulseFire = true;
        }

        protected override string DebugTracableTypeName
        {
            get { return "MidiInputEventSourceHost"; }
        }

        public override bool IsRoutable
        {
            get { return k_isRoutable; }
        }

        public override IRoutable GetRoutable()
        {
            return m_midiDest;
        }

        public override void Build()
        {
            // Tears down any previous registration and timer first, so a second Build does not
            // leave two destinations registered or subscribed.
            Destroy();

            base.Build();

            var signalDest = new MidiSignalDest(m_parentRoutingId);
            m_midiDest = signalDest;
            signalDest.DetectedMessage += new EventHandler<MidiInputEventArgs>(OnMidiMessageDetected);

            var localInstance = LocalTriggerIORegistry.Instance;
            // The range is keyed by the local sub-host and this event's routing id. Destroy builds
            // a range with the same key and destination to deregister it.
            var range = new TriggerSlotIORange(SubHostID.Local, m_eventRoutingId);
            var ioRange = range;
            var dests = new[]
                                    {
                                        signalDest
                                    };

            ioRange.Dests = dests;
            localInstance.RegisterRange(range);
        }

        public override void Destroy()
        {
            if (m_midiDest != null)
            {
                var localInstance = LocalTriggerIORegistry.Instance;
                var range = new TriggerSlotIORange(SubHostID.Local, m_eventRoutingId);
                var ioRange = range;
                var dests = new[]
                                        {
                                            m_midiDest
                                        };

                ioRange.Dests = dests;
                localInstance.DeregisterRange(range);
                MidiSignalDest signalDest = m_midiDest;
                // A new delegate on the same method removes the handler added in Build.
                signalDest.DetectedMessage -= new EventHandler<MidiInputEventArgs>(OnMidiMessageDetected);
            }

            // Runs even when no destination exists, so every Destroy cancels a pending pulse end.
            StopPulseTimer();
            base.Destroy();
        }

        /// <summary>
        /// A NoteOff trigger matches any NoteOff on the same note, whatever its velocity. Other
        /// triggers are compared with SameMessageAnyChannel in all-channels mode, or must compare
        /// equal with CompareTo otherwise. Example: with trigger NoteOff note 60 on channel 2 in
        /// single-channel mode, a NoteOff note 60 on channel 2 matches, while one on channel 3 is
        /// rejected at the channel check.
        /// </summary>
        private bool IsTriggerMessage(MidiMessage message)
        {
            if (m_message == null || message == null)
            {
                return (false);
            }

                // The channel check comes first for every trigger type, and all-channels mode
                // skips it.
                if ((message.Channel != m_message.Channel) && !m_respondToAllChannels)
            {
                return (false);
            }

            if (m_message.CommandType == MidiMessage.Command.NoteOff)
            {
                if (message.CommandType != MidiMessage.Command.NoteOff)
                {
                    return (false);
                }

                if (message.GetNote() != m_message.GetNote())
                {
                    return (false);
                }

                return (true);
            }

            return (
                       m_respondToAllChannels
                           ? message.SameMessageAnyChannel(m_message)
                           : message.CompareTo(m_message) == 0);
        }

        /// <summary>
        /// Only NoteOn triggers can be released, apart from Reset. The release can come from an All
        /// Sound Off or All Notes Off control change, from a NoteOff on the same note, or from a
        /// NoteOn on the same note with velocity 0, which MIDI treats as a note off.
        /// </summary>
        private bool IsReleaseMessage(MidiMessage message)
        {
            if (message == null || m_message == null)
            {
                return (false);
            }

                // Reset is tested before the channel and trigger-type checks, so it releases on
                // any channel and for any trigger.
                if (message.CommandType == MidiMessage.Command.Reset)
            {
                return (true);
            }

            if ((message.Channel != m_message.Channel) && !m_respondToAllChannels)
            {
                return (false);
            }

            if (m_message.CommandType != MidiMessage.Command.NoteOn)
            {
                return (false);
            }

            if (    message.CommandType != MidiMessage.Command.NoteOn &&
                    message.CommandType != MidiMessage.Command.NoteOff)
            {
                // Non-note messages such as control changes reach here. These two release
                // regardless of note, but only on an accepted channel.
                if (message.IsControlChangeAllSoundOff())
                {
                    return (true);
                }

                if (message.IsControlChangeAllNotesOff())
                {
                    return (true);
                }

                return (false);
            }

            if (message.GetNote() != m_message.GetNote())
            {
                return (false);
            }

            if (m_message.CommandType == MidiMessage.Command.NoteOn)
            {
                if (message.CommandType == MidiMessage.Command.NoteOff)
                {
                    return (true);
                }

                if (    message.CommandType == MidiMessage.Command.NoteOn &&
                        message.GetVelocity() == 0)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Data that is not a MidiMessage becomes null and is ignored by both tests. A trigger
        /// always sets the status true, even if it is already true, and in pulse mode it also arms
        /// or re-arms the timer. Release messages are tested only when pulse mode is off and the
        /// message is not itself a trigger.
        /// </summary>
        private void OnMidiMessageDetected(object sender, MidiInputEventArgs args)
        {
            if (IsTriggerMessage((args.Data as MidiMessage)))
            {
                SetCurrentStatus(BoolValueEventArgs.True);
                if (m_pulseFire)
                {
                    StartPulseTimer();
                }
            }
            else if (!m_pulseFire && IsReleaseMessage((args.Data as MidiMessage)))
            {
                // Cancels any pending pulse end before clearing the status.
                StopPulseTimer();
                SetCurrentStatus(BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// When reached from OnPulseTimerElapsed, this runs on a thread-pool thread.
        /// </summary>
        internal void EndPulse()
        {
            SetCurrentStatus(BoolValueEventArgs.False);
        }

        public override void InvokeTest(bool on)
        {
            MidiInputEventArgs testArgs;

            // On, or no trigger set, uses the stored trigger itself. Off builds the opposite note message on the same
            // channel and note, with velocity 0.
            if (on || m_message == null)
            {
                testArgs = new MidiInputEventArgs(m_message);
            }
            else
            {
                // Example: a NoteOn trigger on channel 3, note 64 gives a NoteOff on channel 3,
                // note 64. With pulse mode on, the off test changes nothing, because releases are
                // only handled when pulse mode is off.
                MidiMessage testMsg =
                    MidiMessage.BuildCommonMessage(
                        (int)m_message.GetCommand() == (int)MidiMessage.Command.NoteOn ? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn,
                        m_message.Channel,
                        m_message.GetNote(),
                        1,
                        0);

                testArgs = new MidiInputEventArgs(testMsg);
            }

            // m_midiDest is passed as the sender, and the handler does not read it.
            OnMidiMessageDetected(m_midiDest, testArgs);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            MidiInputEventSourceHost.MidiInputEventSourceHostMemento deviceInfoHostMemento = memento as MidiInputEventSourceHost.MidiInputEventSourceHostMemento;

            if (deviceInfoHostMemento != null)
            {
                m_message = deviceInfoHostMemento.Message;
                m_respondToAllChannels = deviceInfoHostMemento.RespondToAllChannels;
                m_pulseFire = deviceInfoHostMemento.PulseFire;
                // Loading from a memento marks the module as a copy.
                CreationType = ModuleCreationType.Copy;
                // Cancels a timer armed under the previous settings. The status itself is left as
                // it was.
                StopPulseTimer();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            MidiEventSourceSettingsValueEventArgs modifyEventArgs = args as MidiEventSourceSettingsValueEventArgs;

            if (modifyEventArgs != null)
            {
                m_message = modifyEventArgs.Message;
                m_respondToAllChannels = modifyEventArgs.RespondToAllChannels;
                m_pulseFire = modifyEventArgs.PulseFire;
                StopPulseTimer();
            }
        }
        
        /// <summary>
        /// Sets CreationType before delegating. ModuleCreationType.None keeps the current value.
        /// </summary>
        public void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType)
        {
            if (creationType != ModuleCreationType.None)
            {
                CreationType = creationType;
            }

            ConfigureFromEventArgs(args, owner);
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // CreationType is not stored here. ConfigureFromMemento sets it to Copy on restore,
            // whereas CollateEventArgs carries the current value.
            return
                new MidiInputEventSourceHost.MidiInputEventSourceHostMemento(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    m_message,
                    m_respondToAllChannels,
                    m_pulseFire,
                    SourceStatusIsIgnored,
                    SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return
                new MidiEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    m_message,
                    m_respondToAllChannels,
                    m_pulseFire,
                    SourceStatusIsIgnored,
                    SourceIsEventTally,
                    CreationType);
        }

        /// <summary>
        /// Does nothing when no timer exists, so Destroy and the configure methods call it
        /// unconditionally.
        /// </summary>
        private void StopPulseTimer()
        {
            lock (m_timerLock)
            {
                if (m_pulseTimer != null)
                {
                    m_pulseTimer.Dispose();
                    m_pulseTimer = null;
                }
            }
        }

        private void StartPulseTimer()
        {
            lock (m_timerLock)
            {
                // The first pulse creates a timer due after s_pulseDurationMs, with period
                // Timeout.Infinite so it fires once.
                if (m_pulseTimer == null)
                {
					m_pulseTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnPulseTimerElapsed), null, s_pulseDurationMs, Timeout.Infinite);
	                }
                else
                {
                    // A running pulse is pushed back to a full duration from now.
                    m_pulseTimer.Change(s_pulseDurationMs, Timeout.Infinite);
                }
            }
        }

        private void OnPulseTimerElapsed(object state)
        {
            EndPulse();
        }

		/// <summary>
		/// protobuf-net snapshot of the trigger settings. The ProtoMember tag numbers identify
		/// fields in stored data and must stay unchanged.
		/// </summary>
		[ProtoContract]
        public class MidiInputEventSourceHostMemento
            : EventSourceHostMemento
        {
	        [ProtoMember(1)]
            private readonly MidiMessage m_message;

	        [ProtoMember(2)]
            private readonly bool m_respondToAllChannels;

	        [ProtoMember(3)]
            private readonly bool m_pulseFire;

            /// <summary>
            /// Used by deserialization. Fields keep their defaults until the serializer fills them.
            /// </summary>
            public MidiInputEventSourceHostMemento()
            {
            }

            /// <summary>
            /// Passes false in the position where UserKeyEventSourceHostMemento passes
            /// switchFollowsEventTally, so that flag is never stored for MIDI sources.
            /// </summary>
            public MidiInputEventSourceHostMemento(int eventRoutingId, int parentRoutingId, MidiMessage message, bool respondToAllChannels, bool pulseFire, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                m_message = message;
                m_respondToAllChannels = respondToAllChannels;
                m_pulseFire = pulseFire;
            }

            public MidiMessage Message
            {
                get { return (m_message); }
            }

            public bool RespondToAllChannels
            {
                get { return (m_respondToAllChannels); }
            }

            public bool PulseFire
            {
                get { return (m_pulseFire); }
            }
        }
    }
}
