/*
 * Acts as an event source that turns on when a configured MIDI message arrives. Build creates a
 * MidiSignalDest for the parent routing id, subscribes to its detected messages and registers it
 * with LocalTriggerIORegistry as a trigger slot; Destroy deregisters it and stops the timer.
 * OnDetectedMessage sets CurrentStatus true on a matching message. In pulse mode, a one-shot timer
 * on another thread later sets it false, so timer access is locked; otherwise a matching release
 * message sets it false. Settings come from a memento or settings args and are written back the
 * same way.
 */
namespace EventManagement
{
    using System;
    using System.Linq;
    using PRIRORA.ConsoleIO;
    using PRIRORA.EventManagement;
    using PRIRORA.MidiIO;
    using PRIRORA.Severity;
    using PRIRORA.RoutingEngine.IO;
    using ProtoBuf;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.EventManagement.Display;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// MIDI event source. Allows a user to design a custom event triggered by a MIDI message. 
    /// </summary>
    internal class PackageCollectionDatabaseEditor : PRIRORA.EventManagement.EventSourceHost
    {
        #region Breathe exp
        private MidiMessage eventMessage;
        private bool pulseFire;
        /// <summary>
        /// When true, the channel of incoming messages is ignored during matching.
        /// </summary>
        private bool respondToAllChannels;        // Whether or not respond to all channels.
        #endregion
        #region Constructor
        public PackageCollectionDatabaseEditor(int outputID, int firstLog, SeverityTraceSource timerHandle) : base(outputID, firstLog, timerHandle)
        {
            // New sources default to any-channel matching and pulse mode until configuration
            // replaces them.
            this.respondToAllChannels = true;
            this.pulseFire = true;
        }
        #endregion

        /// <summary>
        /// Pulse duration in milliseconds. 
        /// </summary>
        private static uint pulseDuration = 500;
        private readonly bool isRoutable = true; 
        public override bool IsRoutable
        {
            get
            {
                return isRoutable; 
            }
        }
        public override IRoutable GetRoutable()
        {
            return midiDest; 
        }
        public override void Build()
        {
            // Called first so a repeated Build deregisters and unsubscribes the previous
            // destination and stops any pending pulse before a new one is made.
            Destroy(); 
            base.Build(); 
            midiDest = new MidiSignalDest(m_parentRoutingId);
            midiDest.DetectedMessage += OnDetectedMessage; 
            var @switch = LocalTriggerIORegistry.Instance; 
            // Registered under the MidiEventSource sub-host and this source's event routing id;
            // Destroy builds the same range to deregister it.
            var triggerSlot = new TriggerSlotIORange(SubHostID.MidiEventSource, m_eventRoutingId);
            triggerSlot.Dests = new MidiSignalDest[] { midiDest };
            @switch.RegisterRange(triggerSlot); 
        }
        public override void Destroy()
        {
            if (midiDest != null)
            {
                var @switch = LocalTriggerIORegistry.Instance;
                var triggerValue = new TriggerSlotIORange(SubHostID.MidiEventSource, m_eventRoutingId);
                triggerValue.Dests = new MidiSignalDest[] { midiDest };
                @switch.DeregisterRange(triggerValue); 
                // The field is not cleared here, so GetRoutable still returns the last destination
                // until Build replaces it.
                midiDest.DetectedMessage -= OnDetectedMessage; 
            }
            StopPulseTimer();
            base.Destroy(); 
        }
        private MidiSignalDest midiDest;
        #region Logic
        /// <summary>
        /// Returns true if the message and the event message are the same.
        /// </summary>
        private bool IsEventMessage(MidiMessage message)
        {
            if (message == null || this.eventMessage == null)
                return false;

            // With channel filtering on, a message on another channel never matches.
            if ((message.Channel != this.eventMessage.Channel) && this.respondToAllChannels == false)
            {
                return false;
            }
            // Same event. First, determine if they are the same.
            if (this.eventMessage.CommandType == MidiMessage.Command.NoteOff)
            {
                // A NoteOff event matches any NoteOff with the same note; no other field of the
                // message is compared.
                if (message.CommandType != MidiMessage.Command.NoteOff)
                    return false;
                if (message.GetNote() != this.eventMessage.GetNote())
                    return false;
                return true;
            }
            if (respondToAllChannels == true)
            {
                // Otherwise matching uses MidiMessage's own comparison, with or without the
                // channel.
                return message.SameMessageAnyChannel(eventMessage); 
            }
            return message.CompareTo(eventMessage) == 0; 
        }
        private bool IsReleaseMessage(MidiMessage message)
        {
            if (message == null || this.eventMessage == null)
                return false;
            // A Reset message releases regardless of channel or configured message.
            if (message.CommandType == MidiMessage.Command.Reset)
                return true; 
            if ((message.Channel != this.eventMessage.Channel) && this.respondToAllChannels == false)
            {
                return false;
            }
            // Only NoteOn events have a release; for other configured commands this returns false
            // after the reset check.
            if (this.eventMessage.CommandType != MidiMessage.Command.NoteOn)
                return false;
            if (message.CommandType != MidiMessage.Command.NoteOn && message.CommandType != MidiMessage.Command.NoteOff)
            {
                // All Sound Off and All Notes Off control changes release a held note on any
                // matching channel.
                if (message.IsControlChangeAllSoundOff() ||
                    message.IsControlChangeAllNotesOff())
                {
                    return true;
                }
                return false;
            }
            if (message.GetNote() != this.eventMessage.GetNote())
                return false;
            if (this.eventMessage.CommandType == MidiMessage.Command.NoteOn)
            {
                if (message.CommandType == MidiMessage.Command.NoteOff)
                    return true;
                // A NoteOn with velocity 0 is treated like a NoteOff, as MIDI allows.
                if (message.CommandType == MidiMessage.Command.NoteOn && (message.GetVelocity() == 0))
                    return true;
            }

            return false;
        }
        private void OnDetectedMessage(object sender, MidiInputEventArgs e)
        {    
            // A release is checked only for messages that did not match, and only outside pulse
            // mode, since pulse mode ends by timer.
            if (!IsEventMessage(e.Data as MidiMessage))
            {
                if (this.pulseFire == false && IsReleaseMessage(e.Data as MidiMessage))
                {
                    StopPulseTimer(); 
                    CurrentStatus = BoolValueEventArgs.False; 
                }
                
            }
            else
            {
                CurrentStatus = BoolValueEventArgs.True;
                // Restarting on every match extends the pulse: matches at 0 ms and 300 ms clear
                // the status at 800 ms.
                if (this.pulseFire == true)
                    StartPulseTimer(); 
            }
        }
        internal void GenerateView()
        {
            // Also runs as the pulse timer callback, on a thread-pool thread.
            CurrentStatus = BoolValueEventArgs.False;
        }
        #endregion

        #region TestMethods

        public override void InvokeTest(bool on)
        {
            MidiInputEventArgs args;
            if (on)
                args = new MidiInputEventArgs(eventMessage);
            else
            {
                // The off case sends the opposite note command on the same channel and note: a
                // NoteOff for a NoteOn event, otherwise a NoteOn.
                var command = eventMessage.GetCommand() == (Byte)MidiMessage.Command.NoteOn ? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn; 
                args = new MidiInputEventArgs(MidiMessage.BuildCommonMessage(command, eventMessage.Channel, eventMessage.GetNote(), 1, 0));
            }

            // Routed through OnDetectedMessage so test input is matched, pulsed and released like
            // real MIDI input.
            OnDetectedMessage(midiDest, args); 
        }
        #endregion
        #region IEventSource
        /// <summary>
        /// Resurrect event source from memento.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            if (memento is ConnectionHelperDatabaseEditor mid)
            {
                this.eventMessage = mid.SelectDeployment;
                this.respondToAllChannels = mid.ResolveContext;
                this.pulseFire = mid.ListMenuItem;
                // Marks the module as created from configuration, which CollateEventArgs reports.
                this.CreationType = ModuleCreationType.FromConfigFile;
                // Cancels any pulse started under the old settings, so a pending timer cannot
                // clear the status afterwards.
                StopPulseTimer();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            if (args is MidiEventSourceSettingsValueEventArgs mids)
            {
                this.eventMessage = mids.Message;
                this.respondToAllChannels = mids.RespondToAllChannels;
                this.pulseFire = mids.PulseFire;
                StopPulseTimer(); 
            }
        }
        /// <summary>
        /// Resurrect settings from event.
        /// </summary>
        public void AttachTemplate(EventModuleSettingsValueEventArgs outputID, Event firstLog, ModuleCreationType timerHandle)
        {
            // A creation type of None keeps the current CreationType; any other value replaces it
            // before the settings are applied.
            if (timerHandle != ModuleCreationType.None)
            {
                this.CreationType = timerHandle;
            }
            ConfigureFromEventArgs(outputID, firstLog);
        }
        /// <summary>
        /// Gets the most current memento.
        /// </summary>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // The memento stores the message and both flags but not CreationType, which only the
            // settings args carry.
            return new ConnectionHelperDatabaseEditor(m_eventRoutingId, m_parentRoutingId, eventMessage, respondToAllChannels, pulseFire);

        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, eventMessage, respondToAllChannels, pulseFire, CreationType);
        }
        #endregion
        #region Private

        private void StopPulseTimer()
        {
            lock (timerLock)
            {
                // Checked under the lock so a concurrent start or stop cannot dispose a timer
                // twice or miss one.
                if (pulseTimer != null)
                {
                    pulseTimer.Dispose();
                    pulseTimer = null;
                }
            }

        }
        private void StartPulseTimer()
        {
            lock (timerLock)
            {
                if (pulseTimer == null)
                {
                    // The due time is pulseDuration and the period is Infinite, so the timer fires
                    // once per start.
                    pulseTimer = new System.Threading.Timer(OnPulseTimerElapsed, null, pulseDuration, System.Threading.Timeout.Infinite);
                }
                else
                {
                    // An existing timer is re-armed rather than replaced, restarting the countdown
                    // from now.
                    pulseTimer.Change(pulseDuration, System.Threading.Timeout.Infinite);
                }
            }
        }
        private void OnPulseTimerElapsed(Object state)
        {
            GenerateView();
        }
        
        #region Async
        /// <summary>
        /// Guards pulseTimer, which is touched both by MIDI input handling and by configuration
        /// calls.
        /// </summary>
        private readonly object timerLock = new object();
        private System.Threading.Timer pulseTimer;
        #endregion
        #endregion

        #region Memento
        [ProtoContract]
        public class ConnectionHelperDatabaseEditor : EventSourceHost.EventSourceHostMemento
        {
            /// <summary>
            /// Parameterless constructor for ProtoBuf deserialization.
            /// </summary>
            public ConnectionHelperDatabaseEditor() : base()
            { }

            public ConnectionHelperDatabaseEditor(int outputID, int firstLog, MidiMessage timerHandle, bool namesInstance, bool variableHandle) : 
                base(outputID, firstLog)
            {
                this.message = timerHandle;
                this.respondToAllChannels = namesInstance;
                this.pulseFire = variableHandle;
            }
            public MidiMessage SelectDeployment
            {
                get { return this.message; }
            }

            public bool ResolveContext
            {
                get { return this.respondToAllChannels; }
            }

            public bool ListMenuItem
            {
                get { return this.pulseFire; }
            }

            /// <summary>
            /// The message, the any-channel flag and the pulse flag are serialized under tags 1 to
            /// 3.
            /// </summary>
            [ProtoMember(1)]
            private readonly MidiMessage message;

            [ProtoMember(2)]
            private readonly bool respondToAllChannels;

            [ProtoMember(3)]
            private readonly bool pulseFire;
        }
        #endregion

    }
}
