using System;
using System.Diagnostics;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using System.Threading;
using PRIRORA.UtilsLib;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.ConsoleIO;

namespace EventManagement
{
    /// <summary>
    /// IEventSourceHost implementation for the MIDI input event source. Inherits from EventSourceHost and wraps a MidiSignalDest.
    /// </summary>
    internal class ResourceInfoDriveConverter : EventSourceHost
    {
        #region MIDI input handling implementation
        private MidiSignalDest midiDest = null;        // handles MIDI input, if MIDI trigger is active
        private MidiMessage triggerMessage = null;          // MIDI message to match
        private bool respondToAllChannels = true;                 // if true, don't compare MIDI input channels with this.triggerMessage (i.e. compare regardless of channel)
        private readonly bool isRoutable = true;
        #endregion MIDI input handling implementation

        #region MIDI pulsed fire support

        private bool pulseFire;                            // if true, the input is a pulse fire input
        private Timer pulseTimer;                          // ends the pulse in pulsed fire mode
        private readonly object timerLock = new object();

        /// <summary>
        /// This is static, so every MIDI event source uses the same 500 ms pulse length.
        /// </summary>
        private static uint pulseDurationMilliseconds = 500;         // time (ms) after which a pulse is ended

        #endregion MIDI pulsed fire support

        public ResourceInfoDriveConverter(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Pulse fire is on by default until settings are applied from a memento or event args.
            pulseFire = true;
        }

        /// <summary>
        /// Gets the name of this object as used in a call to AppDebug.IO.Trace.  Should
        /// be overridden by all debug tracable implementations.
        /// </summary>
        protected override string DebugTracableTypeName { get { return "MidiInputEventSourceHost"; } }

        /// <summary>
        /// True if there is a routable component of this module
        /// </summary>
        public override bool IsRoutable { get { return isRoutable; } }

        /// <summary>
        /// Get the routable object encapsulated in this Parameter.  If this Parameter is not a routable,
        /// return null.  If this Parameter is a routable, return either this or the appropriate
        /// routable.
        /// </summary>
        /// <returns> The MIDI signal destination, or null if this object is not a routable.</returns>
        public override IRoutable GetRoutable()
        {
            return midiDest;
        }
        /// <summary>
        /// Build members of composite objects.  This implementation builds the MIDI triggers.
        /// </summary>
        public override void Build()
        {
            // Destroy runs first, so a repeated Build deregisters the previous destination and
            // unsubscribes its handler before the new one is registered. Without it, each message
            // could be handled twice.
            Destroy();
            base.Build();
            midiDest = new MidiSignalDest(m_parentRoutingId);
            midiDest.DetectedMessage += OnMidiMessageDetected;

            // register trigger triggers for this event source host with the LocalTriggerIORegistry.
            LocalTriggerIORegistry.Instance.RegisterRange(
                new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId) { Dests = new MidiSignalDest[] { midiDest } });
        }
        /// <summary>
        /// Destroy members of composite objects.  This implementation destroys the MIDI input trigger.
        /// </summary>
        public override void Destroy()
        {
            // Before the first Build there is no destination, so there is nothing to deregister or
            // unsubscribe.
            if (midiDest != null)
            {
                // denegister trigger triggers for this event source host with the LocalTriggerIORegistry.
                LocalTriggerIORegistry.Instance.DeregisterRange(
                    new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId) { Dests = new MidiSignalDest[] { midiDest } });

                midiDest.DetectedMessage -= OnMidiMessageDetected;
            }
            DisposePulseTimer();
            base.Destroy();
        }

        /// <summary>
        /// Compare a message value against this.triggerMessage.  Returns true if the messages match.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool IsTriggerMessage(MidiMessage message)
        {
            // check to make sure the message exists
            if (message == null || triggerMessage == null)
            {
                return false;
            }

            // see if the channels match (unless responding to all channels.)
            if (message.Channel != triggerMessage.Channel && respondToAllChannels == false)
            {
                return false;
            }

            // A note-off trigger matches any note-off for the same note. Velocity is not compared,
            // and the channel was already checked above.
            if (triggerMessage.CommandType == MidiMessage.Command.NoteOff) // triggerMessage is note off
            {
                // first type
                if (message.CommandType != MidiMessage.Command.NoteOff)
                {
                    return false;
                }

                // compare notes
                if (message.GetNote() != triggerMessage.GetNote())
                {
                    return false;
                }

                return true;
            }
            else
            {
                // Other trigger types must match the whole message. SameMessageAnyChannel is used
                // only when channels are ignored, because the channel test above is skipped in
                // that case.
                if (respondToAllChannels == true) // compare the messages but ignore the channels
                {
                    return message.SameMessageAnyChannel(triggerMessage);
                }
                else
                {
                    return message.CompareTo(triggerMessage) == 0;
                }
            }
        }
        /// <summary>
        /// Compare a message value against this.triggerMessage.  Returns true if the messages make the note on
        /// associated with this.triggerMessage release.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool IsReleaseMessage(MidiMessage message)
        {
            // check to make sure the message exists
            if (message == null || triggerMessage == null)
            {
                return false;
            }

            // an 'all stop' message
            if (message.CommandType == MidiMessage.Command.SystemReset)
            {
                return true;
            }

            // see if the channels match (unless responding to all channels).
            if (message.Channel != triggerMessage.Channel && respondToAllChannels == false)
            {
                return false;
            }

            // Only a note-on trigger has a release. For any other trigger type, latched mode sets
            // the status true and never clears it from MIDI input.
            if (triggerMessage.CommandType != MidiMessage.Command.NoteOn)
            {
                return false;
            }

            // the saved message is note on
            if (message.CommandType != MidiMessage.Command.NoteOn && message.CommandType != MidiMessage.Command.NoteOff)
            {
                // All-sound-off and all-notes-off controller messages release a note-on trigger
                // whatever its note, on the matching channel or on any channel when
                // respondToAllChannels is set.
                if (message.IsControlChangeAllSoundOff() == true || message.IsControlChangeAllNotesOff() == true)
                {
                    return true;
                }

                return false;
            }
 
            // test for matching notes
            if (message.GetNote() != triggerMessage.GetNote())
            {
                return false;
            }

            if (triggerMessage.CommandType == MidiMessage.Command.NoteOn)
            {
                if (message.CommandType == MidiMessage.Command.NoteOff)
                {
                    return true;
                }
                else if (message.CommandType == MidiMessage.Command.NoteOn && message.GetVelocity() == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handle an incoming MIDI message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMidiMessageDetected(object sender, MidiInputEventArgs args)
        {
            // In pulse mode only trigger messages are acted on, so release messages are ignored
            // and the status is cleared only by the pulse timer. In latched mode a release message
            // clears the status and cancels any pending pulse.
            if (IsTriggerMessage((args as PRIRORA.TalbeVik.InputActionLib.InputDataEventArgs).Data as MidiMessage))
            {
                SetCurrentStatus(BoolValueEventArgs.True);

                // in pulsed fire mode, start a timer that ends the pulse.
                if (pulseFire == true)
                {
                    // create the timer if needed
                    StartPulseTimer();
                }
            }
            else if (pulseFire == false && IsReleaseMessage((args as PRIRORA.TalbeVik.InputActionLib.InputDataEventArgs).Data as MidiMessage))
            {
                DisposePulseTimer(); // kill the timer

                SetCurrentStatus(BoolValueEventArgs.False);// clear the pressure state
            }
        }

        /// <summary>
        /// Ends a pulse. Called by the pulse fire timer once the pulse duration has elapsed.
        /// </summary>
        internal void EndPulse()
        {
            SetCurrentStatus(BoolValueEventArgs.False);
        }

        /// <summary>
        /// MIDI reset: cancels a pending pulse and clears the status, as an all-stop message does.
        /// </summary>
        internal void JoinPartition()
        {
            DisposePulseTimer();
            SetCurrentStatus(BoolValueEventArgs.False);
        }

        public override void InvokeTest(bool on)
        {
            // For "off", this builds the opposite command on the trigger's channel and note. For a
            // note-on trigger that gives a note-off, which IsReleaseMessage accepts. With no
            // triggerMessage set, a test does nothing, as no message would match.
            if (triggerMessage == null)
                return;
            var testArgs = on
                ? new MidiInputEventArgs(triggerMessage)
                : new MidiInputEventArgs(MidiMessage.BuildCommonMessage(
                    (MidiMessage.Command)triggerMessage.GetCommand() == MidiMessage.Command.NoteOn ? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn,
                    (int)triggerMessage.Channel,
                    triggerMessage.GetNote(), 
                    1, 
                    0, 
                    0, 
                    0));

            OnMidiMessageDetected(midiDest, testArgs);
        }

        #region Memento implementation

        #region memento implementation

        /// <summary>
        /// The ProtoMember numbers are the serialized field tags. Changing or reusing them would
        /// stop saved settings from loading into the right fields.
        /// </summary>
        [ProtoContract]
        public class ActivatorSettingsDriveConverter : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly MidiMessage m_message;                 // MIDI message to match

            [ProtoMember(2)]
            private readonly bool m_respondToAllChannels;                 // if true, don't compare MIDI input channels with the message (i.e. compare regardless of channel)

            [ProtoMember(3)]
            private readonly bool m_pulseFire;                 // if true, make this to a pulse fire input

            public ActivatorSettingsDriveConverter()
            {
            }

            public ActivatorSettingsDriveConverter(
                int eventRoutingId,
                int parentRoutingId,
                MidiMessage message,
                bool respondToAllChannels,
                bool pulseFire,
                bool sourceStatusIsIgnored,
                bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                m_message = message;
                m_respondToAllChannels = respondToAllChannels;
                m_pulseFire = pulseFire;
            }

            public MidiMessage SortStream { get { return m_message; } }

            public bool ReplaceConnection { get { return m_respondToAllChannels; } }

            public bool RegisterXmlFile { get { return m_pulseFire; } }
        }

        #endregion Memento implementation

        /// <summary>
        /// Configure this object from a memento
        /// </summary>
        /// <param name="memento">The memento to configure from</param>
        /// <param name="owner">The Event owning this EventSourceHost</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport); // defined by EventSourceHost
            if (memento is ActivatorSettingsDriveConverter midiMemento)
            {
                triggerMessage = midiMemento.SortStream;
                respondToAllChannels = midiMemento.ReplaceConnection;
                pulseFire = midiMemento.RegisterXmlFile;
                // Restoring from a memento always marks the module as user created.
                CreationType = ModuleCreationType.User;
                
                // A settings change drops any pending end of pulse. The current status is left as
                // it was.
                DisposePulseTimer();
            }
        }
        /// <summary>
        /// Replaces values in this EventSourceHost with those in args.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner); // defined by EventSourceHost
            if (args is MidiEventSourceSettingsValueEventArgs midiArgs)
            {
                triggerMessage = midiArgs.Message;
                respondToAllChannels = midiArgs.RespondToAllChannels;
                pulseFire = midiArgs.PulseFire;
                // Same as for mementos: the pulse timer is cancelled, but the status is not reset.
                DisposePulseTimer();
            }
        }

        /// <summary>
        /// Re-creates this as a new type.
        /// </summary>
        public void RebuildAspect(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType)
        {
            // Unspecified keeps the existing creation type. Any other value replaces it before the
            // settings are applied.
            if (creationType != ModuleCreationType.Unknown)
            {
                CreationType = creationType;
            }
            ConfigureFromEventArgs(args, owner);
        }

        /// <summary>
        /// Create a memento for this object
        /// </summary>
        /// <returns>The created memento</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new ActivatorSettingsDriveConverter(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    triggerMessage,
                    respondToAllChannels,
                    pulseFire,
                    SourceStatusIsIgnored,
                    SourceIsEventTally);
        }
        /// <summary>
        /// Builds a ValueEventArgs from the current status of this object
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    IsEnabled,
                    CurrentStatusBool,
                    triggerMessage,
                    respondToAllChannels,
                    pulseFire,
                    SourceStatusIsIgnored,
                    SourceIsEventTally,
                    CreationType);
        }

        #region private class deconstruction

        private void DisposePulseTimer()
        {
            // This takes the same lock as StartPulseTimer, so a dispose from a settings change
            // cannot interleave with a restart from MIDI input.
            lock (timerLock)
            {
                pulseTimer?.Dispose();
                pulseTimer = null;
            }
        }

        #endregion private class deconstruction

        /// <summary>create the timer if needed</summary>
        private void StartPulseTimer()
        {
            lock (timerLock)
            {
                if (pulseTimer == null)
                {
                    // One-shot timer: the period is Timeout.Infinite, so the callback runs once,
                    // pulseDurationMilliseconds after the trigger, and never repeats.
                    pulseTimer = new Timer(PulseFireTimerCallback, null, (long)pulseDurationMilliseconds, Timeout.Infinite);
                }
                else
                {
                    // A trigger that arrives while a pulse is running restarts the countdown
                    // rather than adding a second timer. For example, triggers at 0 ms and 300 ms
                    // end the pulse at 800 ms, not at 500 ms.
                    pulseTimer.Change((long)pulseDurationMilliseconds, Timeout.Infinite);
                }
            }
        }
        /// <summary>
        /// This runs on a thread-pool thread. An exception left unhandled there would end the
        /// process, so it is traced instead.
        /// </summary>
        private void PulseFireTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MidiInputEventSourceHost.PulseFireTimerCallback");
                EndPulse();
            }
            catch (Exception reason)
            {
                base.TraceEvent(TraceEventType.Error, 0, string.Format("{0}: Encountered exception {1}", "PulseFireTimerCallback", reason));
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        #endregion Memento implementation
    }
}
