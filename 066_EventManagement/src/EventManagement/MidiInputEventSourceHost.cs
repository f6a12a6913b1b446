using System;
using System.Diagnostics;
using System.Threading;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.MidiIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Client.DataClients.DataProviders;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.MidiLib;
namespace EventManagement
{
    /// <summary>
    /// An EventSourceHost that triggers on MIDI inputs.
    /// </summary>
    internal class MidiInputEventSourceHost : EventSourceHost
    {
        #region Member Variables

        private const string TypeName = "MidiInputEventSourceHost";

        private MidiSignalDest signalDest;
        private MidiMessage triggerMessage;
        /// <summary>
        /// Defaults to true in the constructor, as does pulseFire, so a new host matches on any
        /// channel and fires as a pulse.
        /// </summary>
        private bool respondToAllChannels;
        private bool pulseFire;
        private readonly bool isRoutable = true;
        private Timer pulseFireTimer;
        private readonly object timerLock = new object();
        /// <summary>
        /// Pulse length in milliseconds; the status is cleared this long after the last match.
        /// </summary>
        private static uint pulseFireDuration = 500;

        #endregion

        #region Construction

        public MidiInputEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            this.respondToAllChannels = true;
            this.pulseFire = true;
        }
        #endregion

        #region EventSourceHost

        protected override string DebugTracableTypeName
        {
            get { return TypeName; }
        }

        public override bool IsRoutable
        {
            get { return this.isRoutable; }
        }

        public override IRoutable GetRoutable()
        {
            return this.signalDest;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            signalDest = new MidiSignalDest(m_parentRoutingId);
            signalDest.DetectedMessage += this.OnDetectedMessage;

            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.IdGeneratorRoutingScope, m_eventRoutingId) { Dests = new[] { this.signalDest } });
        }

        public override void Destroy()
        {
            if (this.signalDest != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.IdGeneratorRoutingScope, this.m_eventRoutingId) { Dests = new[] { this.signalDest } });
                signalDest.DetectedMessage -= this.OnDetectedMessage;
            }

            CancelPulseFireTimer();
            base.Destroy();
        }


        /// <summary>
        /// Tests whether a midi message matches this EventSourceHost according to the configuration of this EventSourceHost.
        /// </summary>
        /// <param name="message">Message to test. <see cref="MidiMessage"/></param>
        /// <returns>True if a match.</returns>
        private bool IsMatch(MidiMessage message)
        {
            // With no configured trigger message, nothing ever matches.
            if (message == null || triggerMessage == null)
            {
                return false;
            }

            if (message.Channel != triggerMessage.Channel &&
                !this.respondToAllChannels)
            {
                return false;
            }

            // A NoteOff trigger matches any NoteOff with the same note, whatever its velocity. The
            // channel has already been checked above.
            if (triggerMessage.CommandType == MidiMessage.Command.NoteOff)
            {
                if (message.CommandType != MidiMessage.Command.NoteOff)
                {
                    return false;
                }

                if (message.GetNote() != triggerMessage.GetNote())
                {
                    return false;
                }

                return true;
            }

            // Other triggers must match exactly, except for the channel when all channels are
            // accepted.
            if (this.respondToAllChannels)
            {
                return message.SameMessageAnyChannel(triggerMessage);
            }
            
            return 0 == message.CompareTo(triggerMessage);
        }


        /// <summary>
        /// Takes a Midi message and returns whether we consider it a "clear" event. Essentially, we are mapping
        /// the on/off messages to a "this message is true" and then a "the message is no longer true" to make
        /// the GUI up to date.
        /// </summary>
        /// <param name="message">Midi message</param>
        /// <returns>True if the message is a "this message is no longer true" message.</returns>
        private bool IsClearMessage(MidiMessage message)
        {
            if (message == null || triggerMessage == null)
            {
                return false;
            }

            // TotalReset always clears, regardless of channel or trigger.
            if (message.CommandType == MidiMessage.Command.TotalReset)
            {
                return true;
            }

            if (message.Channel != triggerMessage.Channel &&
                !this.respondToAllChannels)
            {
                return false;
            }
            // Only NoteOn triggers have a clear message. Other triggers stay set until the pulse
            // timer or a TotalReset clears them.
            if (triggerMessage.CommandType != MidiMessage.Command.NoteOn)
            {
                return false;
            }

            // At this point we're only interested "paired" messages; a "NoteOn", and a "NoteOff" (or 
            // "NoteOn" with value zero)

            if ((message.CommandType != MidiMessage.Command.NoteOn) &&
                (message.CommandType != MidiMessage.Command.NoteOff))
            {
                // The All Sound Off and All Notes Off control changes clear a NoteOn trigger no
                // matter which note it is.
                if (message.IsControlChangeAllSoundOff() || message.IsControlChangeAllNotesOff())
                {
                    return true;
                }

                return false;
            }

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

                // A NoteOn with velocity zero is treated as a NoteOff for the same note.
                if (message.CommandType == MidiMessage.Command.NoteOn && message.GetVelocity() == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called when a midi message is detected. Tests the message for matching.
        /// </summary>
        /// <param name="sender">Midi message sender.</param>
        /// <param name="e">Message Args.</param>
        private void OnDetectedMessage(object sender, MidiInputEventArgs e)
        {
            // A match sets the status to true. In pulse mode it also starts or restarts the timer,
            // so repeated matches stretch the pulse.
            if (this.IsMatch(e.Data as MidiMessage))
            {
                this.SetCurrentStatus(BoolValueEventArgs.True);

                if (this.pulseFire)
                {
                    StartPulseFireTimer();
                }
            }
            else if ((!pulseFire) && ( this.IsClearMessage(e.Data as MidiMessage)))
            {
                CancelPulseFireTimer();
                this.SetCurrentStatus(BoolValueEventArgs.False);
            }
        }

        internal void ClearStatus()
        {
            this.SetCurrentStatus(BoolValueEventArgs.False);
        }

        /// <summary>
        /// Operational test of the EventSourceHost.
        /// </summary>
        /// <param name="on">True or false to test on or off.</param>
        public override void InvokeTest(bool on)
        {
            MidiInputEventArgs args;

            if (on)
            {
                args = new MidiInputEventArgs(this.triggerMessage);
            }
            else
            {
                args = new MidiInputEventArgs(MidiMessage.BuildCommonMessage(
                        this.triggerMessage.GetCommand() == MidiMessage.Command.NoteOn ? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn,
                        this.triggerMessage.Channel,
                        this.triggerMessage.GetNote(),
                        1,
                        0, 0, 0));
            }

            this.OnDetectedMessage(this.signalDest, args);
        }

        /// <summary>
        /// Configures this EventSourceHost based on the memento.
        /// </summary>
        /// <param name="memento">Memento containing all settings of the EventSourceHost.</param>
        /// <param name="owner">Owner of the event using this event source host, or null.</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner, bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport);

            var mem = memento as MidiInputEventSourceHostMemento;
            if (mem != null)
            {
                this.triggerMessage = mem.Message;
                this.respondToAllChannels = mem.RespondToAllChannels;
                this.pulseFire = mem.PulseFire;
                // Restoring from a memento always marks the creation type AutoMute, whatever it
                // was before.
                this.CreationType = ModuleCreationType.AutoMute;

                // A running pulse from the old settings is cancelled so it cannot clear the status
                // under the new ones.
                CancelPulseFireTimer();
            }
        }

        /// <summary>
        /// Configures this EventSourceHost based on the event args.
        /// </summary>
        /// <param name="args">The event args.</param>
        /// <param name="owner">Owner of the event using this event source host, or null.</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var args2 = args as MidiEventSourceSettingsValueEventArgs;
            if (args2 != null)
            {
                this.triggerMessage = args2.Message;
                this.respondToAllChannels = args2.RespondToAllChannels;
                this.pulseFire = args2.PulseFire;

                CancelPulseFireTimer();
            }
        }
        public void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner, ModuleCreationType creationType)
        {
            // None leaves the current creation type unchanged.
            if (creationType != ModuleCreationType.None)
            {
                this.CreationType = creationType;
            }

            this.ConfigureFromEventArgs(args, owner);


        }


        /// <summary>
        /// Creates a memento of this EventSourceHost's settings.
        /// </summary>
        /// <returns>The Memento of the settings.</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new MidiInputEventSourceHostMemento(this.m_eventRoutingId, 
                                                this.m_parentRoutingId, 
                                                this.triggerMessage, 
                                                this.respondToAllChannels,
                                                this.pulseFire,
                                                this.SourceStatusIsIgnored,
                                                this.SourceIsEventTally);
        }

        /// <summary>
        /// Creates event args of this EventSourceHost's settings.
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(this.m_eventRoutingId, 
                                                             this.m_parentRoutingId, 
                                                             this.IsEnabled, this.CurrentStatusBool, 
                                                             this.triggerMessage, 
                                                             this.respondToAllChannels,
                                                             this.pulseFire,
                                                             this.SourceStatusIsIgnored,
                                                             this.SourceIsEventTally,
                                                             this.CreationType);
        }

        /// <summary>
        /// Cancels/resets the pulse fire timer.
        /// </summary>
        private void CancelPulseFireTimer()
        {
            // Creation, reset and disposal share one lock, so a match and a reconfiguration cannot
            // race on the timer field.
            lock (this.timerLock)
            {
                pulseFireTimer?.Dispose();
                pulseFireTimer = null;
            }
            
        }

        /// <summary>
        /// Creates/resets the pulse fire timer
        /// </summary>
        private void StartPulseFireTimer()
        {
            lock (this.timerLock)
            {
                if (pulseFireTimer == null)
                {
                    // A one-shot timer: a period of -1 means it fires once after
                    // pulseFireDuration.
                    pulseFireTimer = new Timer(PulseFireTimerCallback, null, (long)pulseFireDuration, -1);
                }
                else
                {
                    // Reuses the existing timer and pushes its due time back by a full pulse.
                    pulseFireTimer.Change((long)pulseFireDuration, -1);
                }
            }
        }

        /// <summary>
        /// Callback for when the pulse fire timer fires
        /// </summary>
        /// <param name="state">The state param</param>
        private void PulseFireTimerCallback(object state)
        {
            // Runs on a thread-pool thread. Exceptions are traced here instead of being left to
            // escape the timer callback.
            try
            {
                ThreadManager.AddAndSetDebugName($"{MidiInputEventSourceHost.TypeName}.PulseFireTimerCallback");

                this.ClearStatus();

            }
            // Don't propogate exceptions to the caller.
            catch (Exception e)
            {
                TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    $"PulseFireTimerCallback: Encountered exception {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

        }

        #endregion
        #region Memento
        /// <summary>
        /// Protobuf field numbers 1 to 3 are part of the stored format.
        /// </summary>
        [ProtoContract]
        public class MidiInputEventSourceHostMemento : EventSourceHost.EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly MidiMessage message;

            [ProtoMember(2)]
            private readonly bool respondToAllChannels;

            [ProtoMember(3)]
            private readonly bool pulseFire;

            #region Construction

            public MidiInputEventSourceHostMemento()
            { }

            public MidiInputEventSourceHostMemento(int eventRoutingId, int parentRoutingId, MidiMessage message, bool respondToAllChannels,
                                      bool pulseFire, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                this.message = message;
                this.respondToAllChannels = respondToAllChannels;
                this.pulseFire = pulseFire;
            }

            #endregion

            #region Properties

            /// <summary>
            /// The MidiMessage that the EventSourceHost looks for
            /// </summary>
            public MidiMessage Message
            {
                get { return message; }
            }

            /// <summary>
            /// Indicates whether the events should be triggered on all Midi channels
            /// </summary>
            public bool RespondToAllChannels
            {
                get { return respondToAllChannels; }
            }

            /// <summary>
            /// Indicates whether the events should be pulse fired or latched fired.
            /// </summary>
            public bool PulseFire
            {
                get { return pulseFire; }
            }
            #endregion
        }
        #endregion
    }


}
