/*
 * Compares incoming MIDI messages with a configured message and turns matches into a boolean
 * event-source status. Build creates a MidiSignalDest, subscribes OnMidiMessage to it and
 * registers it with the local trigger registry under the MidiInput sub-host, and Destroy
 * deregisters it. IsMatched sets the status true. In pulse mode a one-shot timer guarded by
 * m_syncToken clears the status after a fixed delay. Otherwise the status stays true until IsReset
 * accepts a note-off style message. Configuration replaces the message, channel mode and pulse
 * mode and cancels any pending pulse.
 */
using System;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.EventManagement.Display;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.ConsoleIO;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.EventManagement
{
   internal class
      MidiInputEventSourceHost : EventSourceHost
   {
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//
// Class attributes
//
//
      // Private
      // ---------
      
      private readonly bool m_thisReallyIsAnEventSource = true;

      /// <summary>
      /// Guards m_touchTimer so creating, restarting and disposing it happen one at a time.
      /// </summary>
      private readonly object m_syncToken = new object();
      /// <summary>
      /// Delay in milliseconds before a pulse-fired status falls back to false; the timer fires
      /// once per start.
      /// </summary>
      private static uint TOUCH_TIMER = 500;


//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//
// Construction/Destruction
//
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//

      // Public
      // ---------

      public
      MidiInputEventSourceHost(
         int eventRoutingId,
         int parentRoutingId,
         SeverityTraceSource log)
         : base(eventRoutingId, parentRoutingId, log)
      {
         // A new host matches on any channel and uses pulse mode until configuration says
         // otherwise.
         m_respondToAllChannels = true;
         m_pulseFire = true;
      }

      protected override string
         DebugTracableTypeName
         => "MidiInputEventSourceHost";

      public override bool
         IsRoutable => m_thisReallyIsAnEventSource;

      public override IRoutable
         GetRoutable()
      {
         return m_midiDest;
      }


//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//
// Public methods
//
//


      public override void
         Build()
      {
         // Tearing down first keeps a rebuild from leaving an earlier destination registered or
         // subscribed.
         Destroy();

         base.Build();

         m_midiDest = new MidiSignalDest(m_parentRoutingId);
         m_midiDest.DetectedMessage += OnMidiMessage;

         var registry = LocalTriggerIORegistry.Instance;
         var range = new TriggerSlotIORange(SubHostID.MidiInput, m_eventRoutingId);
         range.Dests = new []{m_midiDest};
         registry.RegisterRange(range);
      }


      public override void
         Destroy()
      {
         if (m_midiDest != null)
         {
            var registry = LocalTriggerIORegistry.Instance;
            var range = new TriggerSlotIORange(SubHostID.MidiInput, m_eventRoutingId);
            range.Dests = new []{m_midiDest};
            registry.DeregisterRange(range);

            m_midiDest.DetectedMessage -= OnMidiMessage;
         }

         // Runs even when no destination exists, cancelling any pending pulse.
         StopTouchTimer();
         base.Destroy();
      }


      /// <summary>
      /// Decides whether an incoming message is the configured trigger. Null on either side never
      /// matches, and a different channel rejects only when m_respondToAllChannels is off. For a
      /// configured note off, any note off with the same note matches. Everything else is compared
      /// in full, ignoring the channel when responding to all channels.
      /// </summary>
      private bool
         IsMatched(MidiMessage message)
      {
         if (message == null || m_midiMessage == null)
         {
            return false;
         }

         // If not using message channel, this won't work.
         if (message.Channel != m_midiMessage.Channel && !m_respondToAllChannels)
         {
            return false;
         }

         // Note Offs are a special case
         if (m_midiMessage.CommandType == MidiMessage.Command.OFF)
         {
            if (message.CommandType != MidiMessage.Command.OFF)
            {
               return false;
            }

            if (message.GetNote() != m_midiMessage.GetNote())
            {
               return false;
            }

            return true;
         }

         // All else is general comparison
         if (m_respondToAllChannels)
         {
            return message.SameMessageAnyChannel(m_midiMessage);
         }
         else
         {
            return message.CompareTo(m_midiMessage) == 0;
         }
      }

      /// <summary>
      /// Decides whether a message ends a latched status. An ALLOFF command resets whatever is
      /// configured, on any channel. Otherwise only a configured note on can be reset. That takes a
      /// note off or zero-velocity note on with the same note, or a message reporting all sound off
      /// or all notes off. Any other message is rejected.
      /// </summary>
      private bool
         IsReset(MidiMessage message)
      {
         if (message == null || m_midiMessage == null)
         {
            return false;
         }

         // AllOff overrides all
         if (message.CommandType == MidiMessage.Command.ALLOFF)
         {
            return true;
         }

         // If not using message channel, this won't work.
         if (message.Channel != m_midiMessage.Channel && !m_respondToAllChannels)
         {
            return false;
         }

         // Note Ons are a special case
         if (m_midiMessage.CommandType != MidiMessage.Command.ON)
         {
            return false;
         }

         if (message.CommandType != MidiMessage.Command.ON
             && message.CommandType != MidiMessage.Command.OFF)
         {
            if (message.IsControlChangeAllSoundOff() || message.IsControlChangeAllNotesOff())
            {
               return true;
            }
            return false;
         }
          
         if (message.GetNote() != m_midiMessage.GetNote())
         {
            return false;
         }

         if (m_midiMessage.CommandType == MidiMessage.Command.ON)
         {
            if (message.CommandType == MidiMessage.Command.OFF)
            {
               return true;
            }

            if (message.CommandType == MidiMessage.Command.ON)
            {
               // MIDI treats a note on with velocity 0 as a note off, so it resets too.
               if (message.GetVelocity() == 0)
               {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// A match always sets the status true. In pulse mode each match starts or restarts the timer
      /// and reset messages are ignored, so matches at 0 ms and 300 ms clear the status at 800 ms.
      /// Without pulse mode the status stays true until IsReset accepts a message.
      /// </summary>
      private void
         OnMidiMessage(object sender, MidiInputEventArgs e)
      {
         if (IsMatched(e.Data as MidiMessage))
         {
            SetCurrentStatus(BoolValueEventArgs.True);
            if (m_pulseFire)
            {
               StartTouchTimer();
            }
         }
      
         else if (!m_pulseFire && IsReset(e.Data as MidiMessage))
         {
            StopTouchTimer();
            SetCurrentStatus(BoolValueEventArgs.False);
         }
      }

      /// <summary>
      /// Called by OnTouchTimerElapsed on a System.Threading.Timer thread-pool thread; it only ever
      /// clears the status.
      /// </summary>
      internal void
         UpdateCondition()
      {
         SetCurrentStatus(BoolValueEventArgs.False);
      }

      /// <summary>
      /// Replays the configured message for on. For off it sends the same channel and note with the
      /// command swapped, a note on becoming a note off and anything else a note on. IsReset
      /// accepts that when a note on is configured and pulse mode is off.
      /// </summary>
      public override void
         InvokeTest(bool on)
      {
         MidiInputEventArgs args;

         if (on)
         {
            args = new MidiInputEventArgs(m_midiMessage);
         }
         else
         {
            args = new MidiInputEventArgs(
                  MidiMessage.BuildCommonMessage(
                     m_midiMessage.GetCommand() == MidiMessage.Command.ON 
                        ? MidiMessage.Command.OFF 
                        : MidiMessage.Command.ON,
                     m_midiMessage.Channel,
                     m_midiMessage.GetNote(),
                     (byte) 1,
                     (byte) 0));
         }

         OnMidiMessage(m_midiDest, args);
      }

      public override void
         ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
      {
         base.ConfigureFromMemento(memento, owner);

         if (memento is MidiInputEventSourceHostMemento midi)
         {
            m_midiMessage = midi.Message;
            m_respondToAllChannels = midi.RespondToAllChannels;
            m_pulseFire = midi.PulseFire;

            // Only the memento path sets NewEventCreated here; the settings path leaves
            // CreationType to the three-argument overload.
            CreationType = ModuleCreationType.NewEventCreated;
            
            // Cancels a countdown started under the previous configuration so it can't clear the
            // status afterwards.
            StopTouchTimer();
         }
      }

      public override void
         ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
      {
         base.ConfigureFromEventArgs(args, owner);

         if (args is MidiEventSourceSettingsValueEventArgs midi)
         {
            m_midiMessage = midi.Message;
            m_respondToAllChannels = midi.RespondToAllChannels;
            m_pulseFire = midi.PulseFire;

            StopTouchTimer();
         }
      }

      /// <summary>
      /// Sets CreationType before configuring unless None is passed, in which case the current
      /// value is kept; the rest is done by the two-argument override.
      /// </summary>
      public void
         ConfigureFromEventArgs(
         EventModuleSettingsValueEventArgs args,
         Event owner,
         ModuleCreationType creationType
      )
      {
         if (creationType != ModuleCreationType.None)
         {
            CreationType = creationType;
         }

         ConfigureFromEventArgs(args, owner);
      }

      public override EventModuleHostMemento
         CreateMemento()
      {
         // The memento leaves out CreationType and the current status, both of which
         // CollateEventArgs includes.
         return new MidiInputEventSourceHostMemento(
            m_eventRoutingId,
            m_parentRoutingId,
            m_midiMessage,
            m_respondToAllChannels,
            m_pulseFire,
            SourceStatusIsIgnored,
            SourceIsEventTally);
      }

      public override EventModuleSettingsValueEventArgs
         CollateEventArgs()
      {
         return new MidiEventSourceSettingsValueEventArgs(
            m_eventRoutingId,
            m_parentRoutingId,
            IsEnabled,
            CurrentStatusBool,
            m_midiMessage,
            m_respondToAllChannels,
            m_pulseFire,
            SourceStatusIsIgnored,
            SourceIsEventTally,
            CreationType);
      }

      // To avoid dealing with lingering ON commands from the client in pulse mode
      // We use a timer instead of direct UpdateState calls to try to nab the OFFwith 
      // the UpdateStates()

      private void
         StopTouchTimer()
      {
         lock (m_syncToken)
         {
            // Disposing and clearing the field means the next StartTouchTimer creates a fresh
            // timer.
            m_touchTimer?.Dispose();
            m_touchTimer = null;
         }
      }

      private void
         StartTouchTimer()
      {
         lock (m_syncToken)
         {
            // A first start creates the timer as one-shot with period Timeout.Infinite, and later
            // starts push its due time back to the full delay.
            if (m_touchTimer == null)
            {
               var callback = new TimerCallback(OnTouchTimerElapsed);
               m_touchTimer = new Timer(
                  callback,
                  null,
                  TOUCH_TIMER,
                  Timeout.Infinite);
            }
            else
            {
               m_touchTimer.Change(TOUCH_TIMER, Timeout.Infinite);
            }
         }
      }

      private void
         OnTouchTimerElapsed(object state)
      {
         UpdateCondition();
      }

//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//
// Private data
//
//

      // ---------------
      // Data
      // ---------------

      private MidiSignalDest m_midiDest;
      /// <summary>
      /// Configured trigger message; while it is null nothing matches or resets.
      /// </summary>
      private MidiMessage m_midiMessage;
      private bool m_respondToAllChannels;
      private bool m_pulseFire;
      private Timer m_touchTimer;

      // ---------------
      // Memento
      // ---------------

      [ProtoBuf.ProtoContract]
      public class
         MidiInputEventSourceHostMemento
         : EventSourceHostMemento

      {
         public MidiInputEventSourceHostMemento()
         {
         }

         public MidiInputEventSourceHostMemento(
            int eventRoutingId,
            int parentRoutingId,
            MidiMessage message,
            bool respondToAllChannels,
            bool pulseFire,
            bool sourceStatusIsIgnored,
            bool sourceIsEventTally
         )
            : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally)
         {
            m_message = message;
            m_respondToAllChannels = respondToAllChannels;
            m_pulseFire = pulseFire;
         }

         public MidiMessage Message => m_message;
         public bool RespondToAllChannels => m_respondToAllChannels;
         public bool PulseFire => m_pulseFire;

         /// <summary>
         /// Tag numbers identify these fields in stored data and must stay unchanged for existing
         /// mementos to load.
         /// </summary>
         [ProtoBuf.ProtoMember(1)]
         private readonly MidiMessage m_message;
         [ProtoBuf.ProtoMember(2)]
         private readonly bool m_respondToAllChannels;
         [ProtoBuf.ProtoMember(3)]
         private readonly bool m_pulseFire;
      }
   }
}
