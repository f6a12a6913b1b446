/*
 * Binds a user-key switch component to an event. The key shows the event's name as its legend and
 * the event's tally on its LED, and key reports drive this source's boolean status according to
 * m_action. Build obtains the switch component from EventManager, and SetupEventConnection
 * attaches it to the event stored by earlier configuration or to one found by routing id.
 * SetupEventConnection asserts when asked to move to a different event. Destroy resets the
 * displays and detaches the handlers. Mementos and settings carry the action, the ignored-status
 * flag and SwitchFollowsEventTally.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using static PRIRORA.EventManagement.EventModuleHost;

namespace PRIRORA.EventManagement
{
   internal class
      UserKeyEventSourceHost : EventSourceHost
   {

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
      UserKeyEventSourceHost(
         int eventRoutingId,
         int parentRoutingId,
         SeverityTraceSource log)
         : base(eventRoutingId, parentRoutingId, log)
      {
         m_action = UserKeyAction.ToggleTwoStates;
      }

      protected override string
         DebugTracableTypeName
         => "UserKeyEventSourceHost";


//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//
// Public methods
//
//

      private void
         SetupEventConnection(Event evt)
      {
         // Passing the event already followed does nothing, so repeated configuration attaches
         // handlers only once; passing null while following nothing leaves nothing attached.
         if (m_eventBeingFollowed != evt)
         {
            PriroraAssert.Assert(m_eventBeingFollowed == null,
                           "UserKeyEventSource attaching to new event,"
                           + " but already attached to a different event");

            m_eventBeingFollowed = evt;
            // Handlers are attached only when a switch component already exists. If configuration
            // runs before Build, the event is stored and Build wires it when it creates the switch
            // component.
            if (m_switchComponent != null && m_eventBeingFollowed != null)
            {
               m_eventBeingFollowed.NameChanged += TransmitEventNameToDisplay;
               // Called once directly so the legend shows the current name without waiting for a
               // rename.
               TransmitEventNameToDisplay(m_eventBeingFollowed, null);
               m_eventBeingFollowed.EventTallyStateChanged += ReceiveEventTallyStateChange;
               m_switchComponent.SetInputValidity(InputValidity.UserKey, true);
               m_switchComponent.SetOutputValidity(OutputValidity.Led, true);
               m_switchComponent.Triggered += ToggleTriggerState;
            }
         }
      }


      public override void
         Build()
      {
         base.Build();

         if (m_switchComponent == null)
         {
            // The switch component is created once; later Builds reuse it and only retry the event
            // lookup.
            m_switchComponent =
               Singleton<EventManager>.Instance.CopyProject(
                  m_eventRoutingId,
                  EventSourceType.UserKey,
                  0);

            // An event stored by configuration before Build is wired now.
            var storedEvent = m_eventBeingFollowed;
            // Clearing the field makes SetupEventConnection see a change, pass its assert and
            // attach the handlers; a null stored event attaches nothing and falls through to the
            // lookup.
            m_eventBeingFollowed = null;
            SetupEventConnection(storedEvent);
         }

         if (m_eventBeingFollowed == null)
         {
            // Falls back to the event found under this host's routing id; if there is none the key
            // stays unattached.
            var evt = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);

            if (evt != null)
            {
               SetupEventConnection(evt);
            }
         }
      }

      /// <summary>
      /// Non-boolean tally notifications are ignored. The LED mirrors the tally, and with
      /// SwitchFollowsEventTally the source status takes the same value.
      /// </summary>
      private void
         ReceiveEventTallyStateChange(
         object sender,
         System.EventArgs e)
      {
         if (e is BoolValueEventArgs args)
         {
            m_switchComponent?.SendToDisplays(
               args.BoolValue
                  ? LedValueEventArgs.On
                  : LedValueEventArgs.Off);

            if (SwitchFollowsEventTally)
            {
               SetCurrentStatus(args);
            }
         }
      }

      private void
         TransmitEventNameToDisplay(
         object sender,
         System.EventArgs e)
      {
         // Replaces the legends with a single entry holding the event's name; nothing happens
         // unless both an event and a switch component exist.
         if ((m_eventBeingFollowed != null) && (m_switchComponent != null))
         {
            m_switchComponent.ReplaceLegends(
               new[] { m_eventBeingFollowed.Name }, true);
         }
      }

      public override void
         Destroy()
      {
         if (m_switchComponent != null)
         {
            m_switchComponent.SetOutputValidity(OutputValidity.Na, true);
            m_switchComponent.SetInputValidity(InputValidity.Na, true);
            m_switchComponent.ResetLegends();

            m_switchComponent.Triggered -= ToggleTriggerState;
            m_switchComponent = null;
         }

         // Removing handlers that were never added, as when an event was stored before Build, has
         // no effect on a C# event.
         if (m_eventBeingFollowed != null)
         {
            m_eventBeingFollowed.NameChanged -= TransmitEventNameToDisplay;
            m_eventBeingFollowed.EventTallyStateChanged -= ReceiveEventTallyStateChange;
            m_eventBeingFollowed = null;
         }

         base.Destroy();
      }

      /// <summary>
      /// Press and Brief reports, and arguments that aren't SwitchValueEventArgs, are ignored.
      /// Release and Idle count as the key being let go, and every other switch value counts as
      /// held.
      /// </summary>
      private void
         ToggleTriggerState(
         object sender,
         System.EventArgs e)
      {
         if (e is SwitchValueEventArgs press
             && ((press.SwitchValue != SwitchEventType.Press)
             && (press.SwitchValue != SwitchEventType.Brief)))
         {
            var pushedReady =
               press.SwitchValue == SwitchEventType.Release
               || press.SwitchValue == SwitchEventType.Idle;

            // repeat is only true for a held report more than PressHoldDuration milliseconds after
            // the last stamp, with Stopwatch.Frequency converting seconds to ticks.
            var repeat = !pushedReady && Stopwatch.GetTimestamp() - m_lastRemoveTimer > Stopwatch.Frequency
                         * MouseTouchSettings.PressHoldDuration / 1000.0;

            var value = CurrentStatus is BoolValueEventArgs bv ? bv.BoolValue : false;

            if (m_action == UserKeyAction.ToggleTwoStates)
            {
               // Toggle mode flips on each release or idle report and ignores held ones: false,
               // release gives true, idle gives false.
               if (pushedReady)
               {
                  value ^= true;
               }
            }
            else if (m_action == UserKeyAction.HoldToEnableTimed && !pushedReady && !repeat)
            {
               // In timed mode a held report within the hold time sets the opposite of the value
               // saved at the last fallback.
               value = !m_lastCommandValue;
            }
            else if (m_action == UserKeyAction.HoldToEnableInfinite && !pushedReady && repeat)
            {
               // In infinite mode the same inversion applies only to a held report that comes
               // after the hold time.
               value = !m_lastCommandValue;
            }
            else
            {
               // The fallback branch sets the status to !pushedReady, saves the value before it for
               // a later revert, and stamps the time.
               m_lastCommandValue = value;
               value = !pushedReady;
               m_lastRemoveTimer = Stopwatch.GetTimestamp();
            }

            SetCurrentStatus(value
                                ? BoolValueEventArgs.True
                                : BoolValueEventArgs.False);
         }
      }

      public override void InvokeTest(bool on)
      {
         // Does nothing before Build creates the switch component; otherwise on sends Press and
         // off sends Release through ToggleTriggerState.
         if (m_switchComponent != null)
         {
            ToggleTriggerState(null, on
                                        ? SwitchValueEventArgs.Press
                                        : SwitchValueEventArgs.Release);
         }
      }

      public override void
         ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
      {
         base.ConfigureFromMemento(memento, owner);

         if (memento is UserKeyEventSourceHostMemento key)
         {
            // The owner becomes the followed event; before Build it is only stored, and Build
            // attaches it.
            SetupEventConnection(owner);
            m_action = key.Action;
         }
      }

      public override void
         ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
      {
         base.ConfigureFromEventArgs(args, owner);

         if (args is UserKeyEventSourceSettingsValueEventArgs key)
         {
            SetupEventConnection(owner);
            m_action = key.Action;
         }
      }

      public override EventModuleHostMemento
         CreateMemento()
      {
         // Enabled state and current status are left out here and go only into CollateEventArgs.
         return new UserKeyEventSourceHostMemento(
            m_eventRoutingId,
            m_parentRoutingId,
            m_action,
            SourceStatusIsIgnored,
            SwitchFollowsEventTally);
      }

      public override EventModuleSettingsValueEventArgs
         CollateEventArgs()
      {
         return new UserKeyEventSourceSettingsValueEventArgs(
            m_eventRoutingId,
            m_parentRoutingId,
            IsEnabled,
            CurrentStatusBool,
            m_action,
            SourceStatusIsIgnored,
            SwitchFollowsEventTally);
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

      private UserKeyAction m_action;
      /// <summary>
      /// Created once by Build and cleared by Destroy; event handlers are attached only while it
      /// exists.
      /// </summary>
      private EventTriggerAssignerFunction m_switchComponent;
      private Event m_eventBeingFollowed;
      private long m_lastRemoveTimer;
      private bool m_lastCommandValue;

      // ---------------
      // Memento
      // ---------------

      [ProtoBuf.ProtoContract]
      public class
         UserKeyEventSourceHostMemento
         : EventSourceHostMemento
      {
         public UserKeyEventSourceHostMemento()
         {
         }

         /// <summary>
         /// Passes a fixed false to the base constructor ahead of switchFollowsEventTally.
         /// </summary>
         public UserKeyEventSourceHostMemento(
            int eventRoutingId,
            int parentRoutingId,
            UserKeyAction action,
            bool sourceStatusIsIgnored,
            bool switchFollowsEventTally
         )
            : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, switchFollowsEventTally)
         {
            m_action = action;
         }

         public UserKeyAction Action => m_action;

         /// <summary>
         /// Tag 1 identifies the action in stored data and must stay unchanged for existing
         /// mementos to load.
         /// </summary>
         [ProtoBuf.ProtoMember(1)]
         private readonly UserKeyAction m_action;
      }
   }
}
