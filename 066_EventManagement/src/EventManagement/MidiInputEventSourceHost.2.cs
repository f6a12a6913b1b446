/*
 * Turns incoming MIDI messages into the boolean status of an event source. Build creates a
 * MidiSignalDest, subscribes OnMidiMessage and registers the dest with the local trigger registry;
 * Destroy deregisters, unsubscribes and stops the pulse timer. Each message is compared with the
 * stored m_message, and a match sets the status true. The status then goes back to false in one of
 * two ways: with pulse fire on, a one-shot timer clears it after s_pulseDurationMs; with pulse
 * fire off, a matching release message clears it. The stored message, channel mode and pulse mode
 * come from a memento or settings args and are written back the same way.
 */
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Communication;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.UtilsLib;
using System;
using System.Threading;
using System.Linq;
using PRIRORA.TalbeVik.InputActionLib;

namespace EventManagement {
    class MidiInputEventSourceHost : EventSourceHost {
        // props populated if we are built from a memento
        private MidiMessage m_message;
        private bool m_respondToAllChannels;
        private bool m_pulseFire;
        /// <summary>
        /// Pulse length in milliseconds; static, so every instance shares it.
        /// </summary>
        private static uint s_pulseDurationMs = 500;
        private MidiSignalDest m_signalDest;
        /// <summary>
        /// One-shot timer guarded by m_timerLock, since the MIDI handler, configuration calls and
        /// Destroy all create or dispose it.
        /// </summary>
        private Timer m_pulseTimer;
        private readonly object m_timerLock = new object();
        private readonly bool m_isRoutable = true;

        public MidiInputEventSourceHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource) {
            m_respondToAllChannels = true;       // new events respond on all channels
            m_pulseFire = true; // new events fire a pulse
        }

        protected override string DebugTracableTypeName {
            get { return "MidiInputEventSourceHost"; }
        }

        public override bool IsRoutable {
            get { return m_isRoutable; }
        }

        public override PRIRORA.RoutingEngine.IO.IRoutable GetRoutable() {
            return m_signalDest;
        }

        /// <summary>
        /// Destroy runs first so a repeated Build doesn't leave a second registration or handler
        /// behind.
        /// </summary>
        public override void Build() {
            Destroy();
            base.Build();
            m_signalDest = new MidiSignalDest(m_parentRoutingId);
            m_signalDest.DetectedMessage += OnMidiMessage;
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventSource, m_eventRoutingId) { Dests = new[] { m_signalDest } });
        }

        public override void Destroy() {
            if (m_signalDest != null) {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventSource, m_eventRoutingId) { Dests = new[] { m_signalDest } });
                m_signalDest.DetectedMessage -= OnMidiMessage;
            }
            StopPulseTimer();
            base.Destroy();
        }

        // compare an incoming MIDI message to the value we are locked to
        private bool IsActivationMessage(MidiMessage message) {
            // A null on either side never matches; with no stored message, neither InvokeTest nor
            // real input changes the status.
            if (message == null || m_message == null) {
                return false;
            }

            // A different channel fails only in single-channel mode.
            if (message.Channel != m_message.Channel && !m_respondToAllChannels) {
                return false;
            }

            // A stored NoteOff matches any NoteOff with the same note, whatever else the message
            // carries.
            if (m_message.CommandType == MidiMessage.Command.NoteOff) {
                if (message.CommandType != MidiMessage.Command.NoteOff) {
                    // The latched on command is NoteOff so we require an exact command type match
                    return false;
                }
                if (message.GetNote() != m_message.GetNote()) {
                    return false;
                }
                return true;
            } else {
                // Any other command must match in full, ignoring the channel when all channels are
                // accepted.
                if (m_respondToAllChannels) {
                    return message.SameMessageAnyChannel(m_message);
                }
                return message.CompareTo(m_message) == 0;
            }
        }

        // check whether an incoming MIDI message releases the value we are locked to
        private bool IsReleaseMessage(MidiMessage message) {
            // Release checks mirror the activation checks but look for the message that ends a
            // held note.
            if (message == null || m_message == null) {
                return false;
            }

            // A message with an Unknown command releases before any channel or note check.
            if (message.CommandType == MidiMessage.Command.Unknown) {
                return true;
            }
            if (message.Channel != m_message.Channel && !m_respondToAllChannels) {
                return false;
            }
            // Apart from that case, only a stored NoteOn can be released.
            if ((m_message.CommandType != MidiMessage.Command.NoteOn)) {
                return false;
            }
            // Non-note messages release only as an All Sound Off or All Notes Off control change,
            // whatever note is stored.
            if ((message.CommandType != MidiMessage.Command.NoteOn && message.CommandType != MidiMessage.Command.NoteOff)) {
                if (message.IsControlChangeAllSoundOff() || message.IsControlChangeAllNotesOff()) {
                    return true;
                } else {
                    return false;
                }
            }
            if (message.GetNote() != m_message.GetNote()) {
                return false;
            }
            // The same note ends with NoteOff, or with NoteOn at velocity 0, which MIDI treats as
            // a note-off: a stored NoteOn for note 60 is released by NoteOn 60 at velocity 0 but
            // not at velocity 64.
            if (m_message.CommandType == MidiMessage.Command.NoteOn) {
                if (message.CommandType == MidiMessage.Command.NoteOff) {
                    return true;
                }
                if ((message.CommandType == MidiMessage.Command.NoteOn) && (message.GetVelocity() == 0)) {
                    return true;
                }
            }
            return false;
        }

        private void OnMidiMessage(object sender, MidiInputEventArgs e) {
            // Every match sets true again and, in pulse mode, restarts the timer, so matches less
            // than 500 ms apart extend one pulse.
            if (IsActivationMessage((((InputDataEventArgs)e).Data as MidiMessage))) {
                SetCurrentStatus(BoolValueEventArgs.True);
                if (m_pulseFire) {
                    StartPulseTimer();
                }
            } else if (!m_pulseFire && IsReleaseMessage(((InputDataEventArgs)e).Data as MidiMessage)) {
                // Release messages count only with pulse fire off; in pulse mode the timer alone
                // ends the status.
                StopPulseTimer();
                SetCurrentStatus(BoolValueEventArgs.False);
            }
        }
        #region Serialization

        [ProtoContract()]
        public class MidiInputEventSourceHostMemento : EventSourceHostMemento {
            [ProtoMember(1)] private readonly MidiMessage m_message;
            [ProtoMember(2)] private readonly bool m_respondToAllChannels;
            [ProtoMember(3)] private readonly bool m_pulseFire;

            public MidiInputEventSourceHostMemento() {
            }

            public MidiInputEventSourceHostMemento(int eventRoutingId, int parentRoutingId, MidiMessage message, bool respondToAllChannels, bool pulseFire, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false) {
                m_message = message;
                m_respondToAllChannels = respondToAllChannels;
                m_pulseFire = pulseFire;
            }

            public MidiMessage Message {
                get { return m_message; }
            }
            public bool RespondToAllChannels {
                get { return m_respondToAllChannels; }
            }
            public bool PulseFire {
                get { return m_pulseFire; }
            }
        }


        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner) {
            base.ConfigureFromMemento(memento, owner);
            if (memento is MidiInputEventSourceHostMemento midiMemento) {
                m_message = midiMemento.Message;
                m_respondToAllChannels = midiMemento.RespondToAllChannels;
                m_pulseFire = midiMemento.PulseFire;
                // Marks the module as configured and cancels any pending pulse release left from
                // the earlier settings.
                CreationType = ModuleCreationType.Configured;
                StopPulseTimer();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner) {
            base.ConfigureFromEventArgs(args, owner);

            if (args is MidiEventSourceSettingsValueEventArgs eventSide) {
                m_message = eventSide.Message;
                m_respondToAllChannels = eventSide.RespondToAllChannels;
                m_pulseFire = eventSide.PulseFire;
                // New settings also cancel any pending pulse release.
                StopPulseTimer();
            }
        }

        public void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType) {
            // DefaultCreated keeps the existing CreationType; any other value replaces it before
            // the settings are applied.
            if (creationType != ModuleCreationType.DefaultCreated) {
                CreationType = creationType;
            }
            ConfigureFromEventArgs(args, owner);
        }

        public override EventModuleHostMemento CreateMemento() {
            return new MidiInputEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_message, m_respondToAllChannels, m_pulseFire, SourceStatusIsIgnored, SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs() {
            return new MidiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_message, m_respondToAllChannels, m_pulseFire, SourceStatusIsIgnored, SourceIsEventTally, CreationType);
        }

        #endregion
        internal void ReleaseStatus() {
            SetCurrentStatus(BoolValueEventArgs.False);
        }

        private void StopPulseTimer() {
            lock (m_timerLock) {
                // Disposed and nulled, so the next StartPulseTimer makes a fresh timer.
                if (m_pulseTimer != null) {
                    m_pulseTimer.Dispose();
                    m_pulseTimer = null;
                }
            }
        }

        private void StartPulseTimer() {
            lock (m_timerLock) {
                // Due time s_pulseDurationMs with an infinite period fires once; a running timer
                // is rescheduled instead of replaced.
                if (m_pulseTimer == null) {
                    m_pulseTimer = new Timer(new TimerCallback(OnPulseTimerElapsed), null, s_pulseDurationMs, Timeout.Infinite);
                } else {
                    m_pulseTimer.Change(s_pulseDurationMs, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, outside m_timerLock, and only clears the status.
        /// </summary>
        private void OnPulseTimerElapsed(object state) {
            ReleaseStatus();
        }

        public override void InvokeTest(bool on) {
            // On, or no stored message, replays the stored message. Off builds the opposite note
            // command on the same channel and note. A stored NoteOn gives NoteOff, which releases
            // it when pulse fire is off; any other stored command gives NoteOn.
            var testMsgData = on || m_message == null ? new MidiInputEventArgs(m_message)
                : new MidiInputEventArgs(MidiMessage.BuildCommonMessage(
                    ((int)m_message.GetCommand() == (int)MidiMessage.Command.NoteOn ? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn),
                    m_message.Channel, m_message.GetNote(), 1, 0));
            OnMidiMessage(m_signalDest, testMsgData);
        }
    }
}
