/*
 * Two event source hosts turn outside input into an on/off status through SetCurrentStatus. The
 * MIDI host puts a MidiSignalDest in the local trigger registry on Build and checks each detected
 * message against a stored trigger message. It then either raises a status for a fixed time with a
 * one-shot timer or holds it until a matching release message arrives. The user key host binds to
 * its owning Event and an assigner function, shows the event's name and tally on that function,
 * and turns press and release switch events into status according to a UserKeyAction. Both save
 * and load their settings through protobuf mementos and settings event args, and Destroy undoes
 * what Build subscribed and registered.
 */
using System;
using System.Threading;
using System.Diagnostics;

using PRIRORA.UtilsLib;
using PRIRORA.MidiIO;
using PRIRORA.Severity;
using PRIRORA.ConsoleIO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.EventManagement;

using MIDI = PRIRORA.NetworkTypes.MidiLib;

namespace EventManagement
{

    internal class MidiInputEventSourceHost : EventSourceHost
    {
        /// <summary>
        /// Length of a pulse, shared by every instance: 500 ms, used as the due time of a timer
        /// whose period is Infinite, so it fires once per start.
        /// </summary>
        private static uint s_pulseDurationMs = 500;

        protected override string DebugTracableTypeName { get { return "MidiInputEventSourceHost"; } }

        public override bool IsRoutable { get { return m_isRoutable; } }
        public override IRoutable GetRoutable() { return m_signalDest; }

        private readonly bool m_isRoutable = true;
        private MidiSignalDest m_signalDest = null;
        private MIDI.MidiMessage m_message;

        public MidiInputEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Defaults are any channel and pulse mode; ConfigureFromMemento and
            // ConfigureFromEventArgs replace both.
            m_respondToAllChannels = true;
            m_pulseFire = true;
        }

        public override void Build()
        {
            // Destroy runs first so that a repeated Build deregisters the previous dest and
            // unhooks its handler before a new dest is made; otherwise the old dest would still
            // call OnDetectedMessage.
            Destroy();

            base.Build();

            m_signalDest = new MidiSignalDest(m_parentRoutingId);
            m_signalDest.DetectedMessage += OnDetectedMessage;
            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            // The range is keyed by the Midi sub-host and this event's routing id and holds the
            // single dest.
            TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.Midi, m_eventRoutingId);
            range.Dests = new MidiSignalDest[] { m_signalDest };
            registry.RegisterRange(range);
        }

        public override void Destroy()
        {
            if (m_signalDest != null)
            {
                LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
                // Deregistration builds a range with the same key and dest as Build registered.
                TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.Midi, m_eventRoutingId);
                range.Dests = new MidiSignalDest[] { m_signalDest };
                registry.DeregisterRange(range);
                m_signalDest.DetectedMessage -= OnDetectedMessage;
            }

            // Stopping the timer here keeps a pending pulse from calling EndPulse on a destroyed
            // host.
            StopPulseTimer();
            base.Destroy();
        }

        private bool m_respondToAllChannels;
        private bool m_pulseFire;

        /// <summary>
        /// A NoteOff trigger matches any NoteOff with the same note, whatever its velocity. Other
        /// triggers compare the whole message, ignoring the channel when all channels are accepted.
        /// When only one channel is accepted, a message on another channel never matches.
        /// </summary>
        private bool MatchesTriggerMessage(MIDI.MidiMessage message)
        {

            if (message == null || m_message == null) return false;

            if (message.Channel != m_message.Channel && !m_respondToAllChannels) return false;

            // Example: trigger NoteOff note 60 velocity 64; an incoming NoteOff note 60 velocity 0
            // on the same channel matches.
            if (m_message.CommandType == (int)MIDI.MidiMessage.Command.NoteOff)
            {
                if (message.CommandType != (int)MIDI.MidiMessage.Command.NoteOff) return false;
                if (message.GetNote() != m_message.GetNote()) return false;
                return true;
            }

            if (m_respondToAllChannels)
                return message.SameMessageAnyChannel(m_message);

            return message.CompareTo(m_message) == 0;
        }

        /// <summary>
        /// Only a NoteOn trigger has a release, except for command type 0xFF, which releases any
        /// trigger. Non-note messages release only as All Sound Off or All Notes Off control
        /// changes. Note messages release when they carry the same note and are a NoteOff or a
        /// NoteOn with velocity 0.
        /// </summary>
        private bool MatchesReleaseMessage(MIDI.MidiMessage message)
        {
            if (message == null || m_message == null) return false;

            // Checked before the channel test, so it releases from any channel.
            if (message.CommandType == 0xFF) return true;

            if (message.Channel != m_message.Channel && !m_respondToAllChannels) return false;

            if (m_message.CommandType != (int)MIDI.MidiMessage.Command.NoteOn) return false;

            if (message.CommandType != (int)MIDI.MidiMessage.Command.NoteOn && message.CommandType != (int)MIDI.MidiMessage.Command.NoteOff)
            {
                if (message.IsControlChangeAllSoundOff() || message.IsControlChangeAllNotesOff())
                    return true;

                return false;
            }

            if (message.GetNote() != m_message.GetNote()) return false;
            // Example: trigger NoteOn note 60; an incoming NoteOn note 60 velocity 0 returns true,
            // velocity 100 returns false, and NoteOff note 61 returns false.
            if (m_message.CommandType == (int)MIDI.MidiMessage.Command.NoteOn)
            {
                if (message.CommandType == (int)MIDI.MidiMessage.Command.NoteOff) return true;
                if (message.CommandType == (int)MIDI.MidiMessage.Command.NoteOn && message.GetVelocity() == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// The trigger test runs first, so a message that matches the trigger is never taken as a
        /// release. In pulse mode every match restarts the timer and only the timer ends the
        /// status. Release messages are checked only in hold mode.
        /// </summary>
        private void OnDetectedMessage(object sender, MidiInputEventArgs e)
        {
            if (MatchesTriggerMessage(e.Data as MIDI.MidiMessage))
            {
                SetCurrentStatus(BoolValueEventArgs.True);
                if (m_pulseFire) StartPulseTimer();
            }
            else if (!m_pulseFire && MatchesReleaseMessage(e.Data as MIDI.MidiMessage))
            {
                StopPulseTimer();
                SetCurrentStatus(BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// Called from the pulse timer's thread-pool callback, not from the MIDI input path.
        /// </summary>
        internal void EndPulse()
        {
            SetCurrentStatus(BoolValueEventArgs.False);
        }

        /// <summary>
        /// "On" replays the stored trigger. "Off" builds the opposite note command on the same
        /// channel and note: a NoteOn trigger gets a NoteOff, which MatchesReleaseMessage accepts
        /// in hold mode. Any other trigger gets a NoteOn, which never releases because release
        /// needs a NoteOn trigger. In pulse mode "off" does nothing.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            MidiInputEventArgs args;
            if (m_message == null)
                return;
            if (on)
                args = new MidiInputEventArgs(m_message);
            else
                args = new MidiInputEventArgs(MIDI.MidiMessage.BuildCommonMessage(
                        (int)m_message.GetCommand() == (int)MIDI.MidiMessage.Command.NoteOn ? MIDI.MidiMessage.Command.NoteOff : MIDI.MidiMessage.Command.NoteOn,
                        (int)m_message.Channel, m_message.GetNote(), 1, 0, 0, 0));
            OnDetectedMessage(m_signalDest, args);
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            MidiInputEventSourceHostMemento myMemento = memento as MidiInputEventSourceHostMemento;
            if (myMemento != null)
            {
                // New settings replace the old ones and any running pulse timer is stopped; the
                // current status is left as it is.
                m_message = myMemento.Message;
                m_respondToAllChannels = myMemento.RespondToAllChannels;
                m_pulseFire = myMemento.PulseFire;

                // Only the memento path marks the module as a Plugin creation.
                CreationType = ModuleCreationType.Plugin;
                StopPulseTimer();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            MidiEventSourceSettingsValueEventArgs myArgs = args as MidiEventSourceSettingsValueEventArgs;
            if (myArgs != null)
            {
                m_message = myArgs.Message;
                m_respondToAllChannels = myArgs.RespondToAllChannels;
                m_pulseFire = myArgs.PulseFire;

                StopPulseTimer();
            }
        }

        /// <summary>
        /// Sets the creation type unless Unknown is passed, then runs the normal configuration.
        /// </summary>
        public void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType)
        {
            if (creationType != ModuleCreationType.Unknown) CreationType = creationType;
            ConfigureFromEventArgs(args, owner);
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // Argument order must match the memento constructor: message, channel flag, pulse
            // flag, then the two source flags.
            return new MidiInputEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_message, m_respondToAllChannels, m_pulseFire, SourceStatusIsIgnored, SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_message, m_respondToAllChannels, m_pulseFire, SourceStatusIsIgnored, SourceIsEventTally, CreationType);
        }

        /// <summary>
        /// Guarded by m_timerLock so that stopping and restarting from different threads never work
        /// on a half-replaced timer.
        /// </summary>
        private void StopPulseTimer()
        {
            lock (m_timerLock)
            {
                m_pulseTimer?.Dispose();
                m_pulseTimer = null;
            }
        }

        private void StartPulseTimer()
        {
            lock (m_timerLock)
            {
                // The first start creates the one-shot timer and later starts call Change, which
                // restarts the countdown. Example: triggers at 0 ms and 300 ms set the status
                // false at 800 ms, not 500 ms.
                if (m_pulseTimer == null)
                {
                    m_pulseTimer = new Timer(new TimerCallback(OnPulseTimerElapsed), null, s_pulseDurationMs, Timeout.Infinite);
                }
                else
                    m_pulseTimer.Change(s_pulseDurationMs, Timeout.Infinite);
            }
        }

        private Timer m_pulseTimer;
        private readonly object m_timerLock = new object();

        /// <summary>
        /// Exceptions are swallowed because an unhandled exception in a Threading.Timer callback
        /// would end the process.
        /// </summary>
        private void OnPulseTimerElapsed(object state)
        {
            try
            {
                EndPulse();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serialized by protobuf-net; members 1 to 3 identify the fields in stored data, so their
        /// numbers must stay fixed.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class MidiInputEventSourceHostMemento : EventSourceHostMemento
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            private readonly MIDI.MidiMessage m_message;

            [ProtoBuf.ProtoMemberAttribute(2)]
            private readonly bool m_respondToAllChannels;

            [ProtoBuf.ProtoMemberAttribute(3)]
            private readonly bool m_pulseFire;

            /// <summary>
            /// Parameterless constructor used by the deserializer.
            /// </summary>
            public MidiInputEventSourceHostMemento() { }
            public MidiInputEventSourceHostMemento(int eventRoutingId, int parentRoutingId, MIDI.MidiMessage message, bool respondToAllChannels, bool pulseFire, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                m_message = message;
                m_respondToAllChannels = respondToAllChannels;
                m_pulseFire = pulseFire;
            }
            public MIDI.MidiMessage Message { get { return m_message; } }
            public bool RespondToAllChannels { get { return m_respondToAllChannels; } }
            public bool PulseFire { get { return m_pulseFire; } }
        }
    }

    internal class UserKeyEventSourceHost : EventSourceHost
    {
        private UserKeyAction m_action;
        private EventTriggerAssignerFunction m_function;
        private Event m_event;
        /// <summary>
        /// Stopwatch tick count of the last recorded press and the status just before it; both are
        /// set only in the final branch of OnFunctionTriggered and read by the toggle actions.
        /// </summary>
        private long m_pressTimestamp;
        private bool m_stateBeforePress;

        public UserKeyEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            m_action = UserKeyAction.PressRelease;
        }

        protected override string DebugTracableTypeName { get { return "UserKeyEventSourceHost"; } }

        /// <summary>
        /// Does nothing if already bound to this event. Handlers are hooked only when both the
        /// function and the event exist at the moment of binding.
        /// </summary>
        private void AttachToEvent(Event ownerEvent)
        {
            if (m_event != ownerEvent)
            {
                PriroraAssert.Assert(m_event == null, "UserKeyEventSource attaching to new event, but already attached to a different event");
                m_event = ownerEvent;

                if (m_function != null && m_event != null)
                {
                    m_event.NameChanged += OnEventNameChanged;
                    // Called at once so the function's legend shows the current name before any
                    // rename.
                    OnEventNameChanged(m_event, null);
                    m_event.EventTallyStateChanged += OnEventTallyStateChanged;
                    m_function.SetInputValidity(InputValidity.Digital, true);
                    m_function.SetOutputValidity(OutputValidity.Digital, true);
                    m_function.Triggered += OnFunctionTriggered;
                }
            }
        }

        public override void Build()
        {
            base.Build();

            if (m_function == null)
            {
                // Fetched only once; Destroy clears it so the next Build fetches it again.
                m_function = Singleton<EventManager>.Instance.SortReference(m_eventRoutingId, EventSourceType.UserKeyEvent, 0);
            }

            if (m_event == null)
            {
                Event myEvent = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
                if (myEvent != null)
                    AttachToEvent(myEvent);
            }
        }

        /// <summary>
        /// Every tally change drives the display LED; the status follows it only when
        /// SwitchFollowsEventTally is set.
        /// </summary>
        private void OnEventTallyStateChanged(object sender, EventArgs e)
        {
            BoolValueEventArgs currentStatus = e as BoolValueEventArgs;
            if (currentStatus != null)
            {
                m_function?.SendToDisplays(currentStatus.BoolValue ? LedValueEventArgs.On : LedValueEventArgs.Off);

                if (SwitchFollowsEventTally)
                    SetCurrentStatus(currentStatus);
            }
        }

        private void OnEventNameChanged(object sender, EventArgs e)
        {
            if (m_event != null && m_function != null)
            {
                m_function.ReplaceLegends(new[] { m_event.Name }, true);
            }
        }

        /// <summary>
        /// Resets the function's validity and legends and unhooks both objects, leaving the host as
        /// before Build.
        /// </summary>
        public override void Destroy()
        {
            if (m_function != null)
            {
                m_function.SetOutputValidity(OutputValidity.Unassigned, true);
                m_function.SetInputValidity(InputValidity.Unassigned, true);
                m_function.ResetLegends();
                m_function.Triggered -= OnFunctionTriggered;
                m_function = null;
            }

            if (m_event != null)
            {
                m_event.NameChanged -= OnEventNameChanged;
                m_event.EventTallyStateChanged -= OnEventTallyStateChanged;
                m_event = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Unknown and UnknownHold switch values are ignored. Every other value ends in exactly one
        /// SetCurrentStatus call, based on the action, whether it is a release and whether the
        /// press counts as held.
        /// </summary>
        private void OnFunctionTriggered(object sender, EventArgs e)
        {
            SwitchValueEventArgs theSwitch = e as SwitchValueEventArgs;

            if (theSwitch != null && theSwitch.SwitchValue != SwitchEventType.Unknown && theSwitch.SwitchValue != SwitchEventType.UnknownHold)
            {
                bool isRelease = theSwitch.SwitchValue == SwitchEventType.Release || theSwitch.SwitchValue == SwitchEventType.ReleaseHold;

                // Held means more than PressHoldDuration ms since the last recorded press,
                // converted to ticks. Example: Frequency 10,000,000 and 500 ms give a
                // 5,000,000-tick threshold. A release is never held.
                bool isHeld = !isRelease && Stopwatch.GetTimestamp() - m_pressTimestamp > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000d;

                // Starts from the current status, or false if the status is not a
                // BoolValueEventArgs.
                bool newState = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;

                // In PressRelease mode a press leaves the status unchanged and each release flips
                // it.
                if (m_action == UserKeyAction.PressRelease)
                {
                    if (isRelease)
                        newState = !newState;
                }
                else if (m_action == UserKeyAction.ToggleOnPress && !isRelease && !isHeld)
                {
                    // A press that comes within the hold time of the last recorded press sets the
                    // opposite of the state recorded before that press.
                    newState = !m_stateBeforePress;
                }
                else if (m_action == UserKeyAction.ToggleOnPressAndHoldRelease && !isRelease && isHeld)
                {
                    // A press counted as held sets the opposite of the state recorded before the
                    // last recorded press.
                    newState = !m_stateBeforePress;
                }
                else
                {
                    // Every other case records the state before the press, restarts the hold clock
                    // and sets the status to whether this event was a press.
                    m_stateBeforePress = newState;
                    newState = !isRelease;
                    m_pressTimestamp = Stopwatch.GetTimestamp();
                }

                SetCurrentStatus(newState ? BoolValueEventArgs.True : BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// Feeds a plain press or release through the same path as the hardware, so in PressRelease
        /// mode "on" changes nothing and "off" flips the status.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if (m_function != null)
                OnFunctionTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            UserKeyEventSourceHostMemento myMemento = memento as UserKeyEventSourceHostMemento;

            if (myMemento != null)
            {
                // The owner is bound before the action is read; if the function does not exist
                // yet, no handlers are hooked.
                AttachToEvent(owner);
                m_action = myMemento.Action;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            UserKeyEventSourceSettingsValueEventArgs myArgs = args as UserKeyEventSourceSettingsValueEventArgs;

            if (myArgs != null)
            {
                AttachToEvent(owner);
                m_action = myArgs.Action;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // SwitchFollowsEventTally goes in the last base argument and the one before it is
            // false, the reverse of the MIDI host's memento.
            return new UserKeyEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, SourceStatusIsIgnored, SwitchFollowsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                                                                IsEnabled, CurrentStatusBool, m_action, SourceStatusIsIgnored, SwitchFollowsEventTally);
        }

        /// <summary>
        /// The action is stored as protobuf member 1, so that number must stay fixed for stored
        /// data to load.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class UserKeyEventSourceHostMemento : EventSourceHostMemento
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            private readonly UserKeyAction m_action;

            public UserKeyEventSourceHostMemento() { }
            public UserKeyEventSourceHostMemento(int eventRoutingId, int parentRoutingId, UserKeyAction action, bool sourceStatusIsIgnored, bool switchFollowsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, switchFollowsEventTally)
            {
                m_action = action;
            }

            public UserKeyAction Action { get { return m_action; } }
        }
    }
}
