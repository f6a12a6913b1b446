/*
 * Watches MIDI input for one configured trigger message and turns matches into a boolean status.
 * Build creates a MidiSignalDest, hooks its DetectedMessage event to OnMessageDetected and
 * registers it with LocalTriggerIORegistry, while Destroy undoes that and stops the timer. In
 * pulse mode a trigger sets the status true and arms a one-shot timer whose callback resets it to
 * false. Otherwise the status stays true until a matching release message arrives. Settings arrive
 * from a protobuf memento or from settings event args, and are written back out the same two ways.
 */
namespace EventManagement
{
    using System.Threading;
    using PRIRORA.MidiIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes.EventManagement.Display;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.EventManagement;
    using PRIRORA.UtilsLib;
    using PRIRORA.ConsoleIO;

    // Handles midi messages of a given note. Can be configured to trigger an Event on each
    // note, or trigger until another message.
    internal class ActionHelperGroupAttribute : EventSourceHost
    {
        /// <summary>
        /// Length of a pulse in pulse mode. Each new trigger restarts the countdown from this
        /// value, so rapid repeats keep the status true.
        /// </summary>
        private const uint PulseDurationMs = 500;

        private readonly bool isRoutable = true;

        /// <summary>
        /// Serialises creation, rescheduling and disposal of pulseTimer across every caller of
        /// StartPulseTimer and StopPulseTimer.
        /// </summary>
        private readonly object timerLock = new object();
        private MidiSignalDest midiDest;
        private MidiMessage triggerMessage;
        private bool respondToAllChannels;
        private bool pulseFire;
        private Timer pulseTimer;

        public ActionHelperGroupAttribute(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Until configured, the source accepts any channel and fires pulses.
            this.respondToAllChannels = true;
            this.pulseFire = true;
        }

        public override bool IsRoutable => isRoutable;

        public override PRIRORA.RoutingEngine.IO.IRoutable GetRoutable()
        {
            return this.midiDest;
        }

        public override void Build()
        {
            // Tearing down first lets Build run repeatedly without leaving a second registration
            // or a second handler behind.
            this.Destroy();

            base.Build();

            this.midiDest = new MidiSignalDest(this.m_parentRoutingId);
            this.midiDest.DetectedMessage += this.OnMessageDetected;

            // Registration makes midiDest reachable as a native trigger destination under this
            // source's routing id. Destroy deregisters a range built with the same ids and
            // destination.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.Native, this.m_eventRoutingId)
            {
                Dests = new[] { this.midiDest }
            });
        }

        public override void Destroy()
        {
            if (this.midiDest != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.Native, this.m_eventRoutingId)
                {
                    Dests = new[] { this.midiDest }
                });

                this.midiDest.DetectedMessage -= this.OnMessageDetected;
            }

            // Stopping the timer here keeps a pending pulse from resetting the status after
            // teardown.
            this.StopPulseTimer();
            base.Destroy();
        }

        /// <summary>
        /// A NoteOff trigger matches any NoteOff with the same note, whatever its velocity. Other
        /// triggers need a full match: SameMessageAnyChannel when all channels are accepted, or
        /// CompareTo returning zero otherwise.
        /// </summary>
        private bool IsTriggerMessage(MidiMessage message)
        {
            if (message == null || this.triggerMessage == null)
            {
                return false;
            }

            // The channel filter applies only when respondToAllChannels is false.
            if ((!this.respondToAllChannels) && message.Channel != this.triggerMessage.Channel)
            {
                return false;
            }

            if (this.triggerMessage.CommandType == MidiMessage.Command.NoteOff)
            {
                if (message.CommandType != MidiMessage.Command.NoteOff)
                {
                    return false;
                }

                if (message.GetNote() != this.triggerMessage.GetNote())
                {
                    return false;
                }

                return true;
            }

            if (this.respondToAllChannels)
            {
                return message.SameMessageAnyChannel(this.triggerMessage);
            }

            return message.CompareTo(this.triggerMessage) == 0;
        }

        /// <summary>
        /// Only a NoteOn trigger can be released. Take a trigger of NoteOn, channel 1, note 60,
        /// with channel filtering on. NoteOff ch1 note 60 releases it, and so does NoteOn ch1 note
        /// 60 at velocity 0. The all-sound-off and all-notes-off control changes on ch1 also
        /// release it. Nothing on channel 2 does.
        /// </summary>
        private bool IsReleaseMessage(MidiMessage message)
        {
            if (message == null || this.triggerMessage == null)
            {
                return false;
            }

            // System messages release whatever their channel or note, because this check comes
            // before the channel filter.
            if (message.CommandType == MidiMessage.Command.SystemMessage)
            {
                return true;
            }

            if ((!this.respondToAllChannels) && message.Channel != this.triggerMessage.Channel)
            {
                return false;
            }

            if (this.triggerMessage.CommandType != MidiMessage.Command.NoteOn)
            {
                return false;
            }

            // Among non-note messages, only the two interrupt control changes count as a release.
            if (message.CommandType != MidiMessage.Command.NoteOn && message.CommandType != MidiMessage.Command.NoteOff)
            {
                // filter interrupts
                if (message.IsControlChangeAllSoundOff() || message.IsControlChangeAllNotesOff())
                    return true;

                return false;
            }

            if (message.GetNote() != this.triggerMessage.GetNote())
            {
                return false;
            }

            if (this.triggerMessage.CommandType == MidiMessage.Command.NoteOn)
            {
                if (message.CommandType == MidiMessage.Command.NoteOff)
                {
                    return true;
                }

                // A NoteOn with velocity zero is the standard MIDI equivalent of a NoteOff, so it
                // also releases.
                if (message.CommandType == MidiMessage.Command.NoteOn && message.GetVelocity() == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Trigger matching takes precedence over release matching. Release messages are acted on
        /// only in latched mode, since in pulse mode the timer alone clears the status.
        /// </summary>
        private void OnMessageDetected(object sender, MidiInputEventArgs e)
        {
            if (this.IsTriggerMessage(e.Data as MidiMessage))
            {
                CurrentStatus = BoolValueEventArgs.True;

                if (this.pulseFire)
                {
                    // Retriggering while a pulse runs reschedules the existing timer rather than
                    // creating another.
                    this.StartPulseTimer();
                }
            }
            else if (!this.pulseFire && this.IsReleaseMessage(e.Data as MidiMessage))
            {
                this.StopPulseTimer();

                CurrentStatus = BoolValueEventArgs.False;
            }
        }

        /// <summary>
        /// Resets the status to false. This serves as the pulse timer's expiry action and is also
        /// reachable from elsewhere in the assembly.
        /// </summary>
        internal void OpenContext()
        {
            CurrentStatus = BoolValueEventArgs.False;
        }

        /// <summary>
        /// Feeds a synthetic message through the same handler as real input. An on test replays the
        /// trigger itself. An off test sends the opposite note command on the trigger's channel and
        /// note, so a NoteOn trigger yields a NoteOff that IsReleaseMessage accepts in latched
        /// mode.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            MidiInputEventArgs midiEvent;

            // With no trigger configured, the null message fails both checks, so the test changes
            // nothing.
            if (on || this.triggerMessage == null)
            {
                midiEvent = new MidiInputEventArgs(this.triggerMessage);
            }
            else
            {
                // generate a midi message to mimic this one's release
                midiEvent = new MidiInputEventArgs(MidiMessage.BuildCommonMessage(((int)this.triggerMessage.GetCommand() == (int) MidiMessage.Command.NoteOn) ? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn, (int)this.triggerMessage.Channel, this.triggerMessage.GetNote(), 1, 0));
            }

            this.OnMessageDetected(this.midiDest, midiEvent);
        }

        /// <summary>
        /// Only mementos of the nested type are applied; any other type is ignored. ChangeLine,
        /// TestProcess and LoadBitmap carry the trigger, the all-channels flag and pulse mode, and
        /// the source is then marked Configured.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            if (memento is ClientHelperGroupAttribute)
            {
                ClientHelperGroupAttribute messageMemento = (ClientHelperGroupAttribute)memento;

                this.triggerMessage = messageMemento.ChangeLine;
                this.respondToAllChannels = messageMemento.TestProcess;
                this.pulseFire = messageMemento.LoadBitmap;

                this.CreationType = ModuleCreationType.Configured;

                // Stopping the timer keeps a pulse started under the old settings from firing
                // after reconfiguration.
                this.StopPulseTimer();
            }
        }

        /// <summary>
        /// Unlike the memento path, this leaves CreationType unchanged. ToggleConnection sets
        /// CreationType first when it is given a defined value.
        /// </summary>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            if (args is MidiEventSourceSettingsValueEventArgs)
            {
                MidiEventSourceSettingsValueEventArgs midiEventSourceSettingsEventArgs = (MidiEventSourceSettingsValueEventArgs)args;

                this.triggerMessage = midiEventSourceSettingsEventArgs.Message;
                this.respondToAllChannels = midiEventSourceSettingsEventArgs.RespondToAllChannels;
                this.pulseFire = midiEventSourceSettingsEventArgs.PulseFire;

                this.StopPulseTimer();
            }
        }

        public void ToggleConnection(EventModuleSettingsValueEventArgs settings, Event owner, ModuleCreationType creationType)
        {
            // Passing Undefined keeps the current creation type.
            if (creationType != ModuleCreationType.Undefined)
            {
                this.CreationType = creationType;
            }

            this.ConfigureFromEventArgs(settings, owner);
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // Captures the routing ids and the same three settings that ConfigureFromMemento reads
            // back.
            return new ClientHelperGroupAttribute(this.m_eventRoutingId, this.m_parentRoutingId, this.triggerMessage, this.respondToAllChannels, this.pulseFire);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId, this.triggerMessage, this.respondToAllChannels, this.pulseFire, this.CreationType);
        }

        private void StopPulseTimer()
        {
            lock (this.timerLock)
            {
                // With no timer running, this only leaves the field null.
                this.pulseTimer?.Dispose();

                this.pulseTimer = null;
            }
        }

        private void StartPulseTimer()
        {
            lock (this.timerLock)
            {
                if (this.pulseTimer == null)
                {
                    // A period of -1 makes the timer one-shot: it fires once after the pulse
                    // duration and does not repeat until restarted.
                    this.pulseTimer = new Timer(this.OnPulseTimerElapsed, null, (long)ActionHelperGroupAttribute.PulseDurationMs, -1);
                }
                else
                {
                    // Calling Change with the full duration restarts the countdown, so the pulse
                    // ends 500 ms after the latest trigger.
                    this.pulseTimer.Change((long)ActionHelperGroupAttribute.PulseDurationMs, -1);
                }
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread. The timer object stays in the field and is reused by
        /// the next StartPulseTimer.
        /// </summary>
        private void OnPulseTimerElapsed(object state)
        {
            this.OpenContext();
        }

        /// <summary>
        /// Protobuf-serialised snapshot of the trigger settings. The parameterless constructor lets
        /// the serializer create instances.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ClientHelperGroupAttribute : EventSourceHostMemento
        {

            /// <summary>
            /// Member numbers identify fields in serialised data, so renumbering them stops stored
            /// mementos from reading back correctly.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly MidiMessage message;

            [ProtoBuf.ProtoMember(2)]
            private readonly bool respondToAllChannels;

            [ProtoBuf.ProtoMember(3)]
            private readonly bool pulseFire;

            public ClientHelperGroupAttribute()
                : base()
            {
            }

            public ClientHelperGroupAttribute(int eventRoutingId, int parentRoutingId, MidiMessage message, bool respondToAllChannels, bool pulseFire)
                : base(eventRoutingId, parentRoutingId)
            {
                this.message = message;
                this.respondToAllChannels = respondToAllChannels;
                this.pulseFire = pulseFire;
            }

            public MidiMessage ChangeLine => this.message;

            public bool TestProcess => this.respondToAllChannels;

            public bool LoadBitmap => this.pulseFire;
        }
    }
}
