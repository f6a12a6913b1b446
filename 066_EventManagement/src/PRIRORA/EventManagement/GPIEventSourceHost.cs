/*
 * Turns activity reported by a single GPI input into the boolean status of an event source. Build
 * creates a GpiSignalDest, subscribes OnGpiActivity to it and registers it with the local trigger
 * registry under the GpiInput sub-host and this host's event routing id, and Destroy undoes those
 * steps. Each activity report takes the first GPI in the collection and decides whether it counts
 * as active, honouring m_inverted. It then applies m_action to produce the new status.
 * ConfigureFromMemento and ConfigureFromEventArgs set the action and inversion, and CreateMemento
 * and CollateEventArgs write them back out.
 */
using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.GpioLib;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.ConsoleIO;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.EventManagement
{
   internal class
      GpiInputEventSourceHost : EventSourceHost
   {
      private readonly bool m_thisReallyIsAnEventSource = true;

//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//
// Construction/Destruction
//
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////

      public
      GpiInputEventSourceHost(
         int eventRoutingId,
         int parentRoutingId,
         SeverityTraceSource log)
         : base(eventRoutingId, parentRoutingId, log)
      {
         // A new host starts in Consistent mode with non-inverted input until configuration
         // replaces them.
         m_action = GpiInputAction.Consistent;
         m_inverted = false;
      }

      protected override string
         DebugTracableTypeName
         => "GpiInputEventSourceHost";

      public override bool
         IsRoutable => m_thisReallyIsAnEventSource;

      public override IRoutable
         GetRoutable()
      {
         // Null before Build or after Destroy, since m_gpiDest only exists between them.
         return m_gpiDest;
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
         // Tearing down first makes Build repeatable; otherwise a second call would leave the old
         // destination registered and still wired to OnGpiActivity.
         Destroy();

         base.Build();

         m_gpiDest = new GpiSignalDest(m_parentRoutingId, 1);
         m_gpiDest.DetectedActivity += OnGpiActivity;

         var registry = LocalTriggerIORegistry.Instance;
         var range = new TriggerSlotIORange(SubHostID.GpiInput, m_eventRoutingId);
         range.Dests = new []{m_gpiDest};
         registry.RegisterRange(range);
      }

      public override void
         Destroy()
      {
         // The guard lets Destroy run before Build, or twice in a row, without deregistering
         // anything, while the base teardown still runs.
         if (m_gpiDest != null)
         {
            var registry = LocalTriggerIORegistry.Instance;
            var range = new TriggerSlotIORange(SubHostID.GpiInput, m_eventRoutingId);
            range.Dests = new []{m_gpiDest};
            registry.DeregisterRange(range);

            m_gpiDest.DetectedActivity -= OnGpiActivity;
            m_gpiDest = null;
         }

         base.Destroy();
      }

      /// <summary>
      /// Reports whose data isn't a GpiCollection, empty collections and inputs in the Na state are
      /// ignored and leave the status unchanged; only the first GPI in the collection is examined.
      /// </summary>
      private void
         OnGpiActivity(object sender,
         GpiInputEventArgs e)
      {
         TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");
         if (e.Data is GpiCollection newData)
         {
            var gpi = newData.GpiList.FirstOrDefault();
            if (gpi != null)
            {
               if (gpi.Status != Gpi.State.Na)
               {
                  // Without inversion the Off state counts as active, and with inversion the On
                  // state does. repeat is only true for an inactive report arriving more than
                  // PressHoldDuration milliseconds after the last stamp, because
                  // Stopwatch.Frequency is ticks per second.
                  var active = m_inverted ? gpi.Status == Gpi.State.On : gpi.Status == Gpi.State.Off;
                  var repeat = !active && Stopwatch.GetTimestamp() - m_lastRemoveTimer > Stopwatch.Frequency
                               * MouseTouchSettings.PressHoldDuration / 1000.0;
                  var value = CurrentStatus is BoolValueEventArgs bv ? bv.BoolValue : false;
                  // Consistent flips the status on each active report and ignores inactive ones,
                  // so each activation toggles: false, active gives true, inactive keeps true,
                  // active gives false.
                  if (m_action == GpiInputAction.Consistent)
                  {
                     if (active)
                     {
                        value ^= true;
                     }
                  }
                  else if (m_action == GpiInputAction.HoldToEnableInfinite && !active && !repeat)
                  {
                     // A release within the hold time restores the opposite of the value saved
                     // when the input went active, so a short press latches the change: status
                     // false, an active report sets true and saves false, and a quick inactive
                     // report then sets true.
                     value = !m_lastCommandValue;
                  }
                  else if (m_action == GpiInputAction.HoldToEnableTimed && !active && repeat)
                  {
                     // In timed mode the inversion applies only to a release after the hold time;
                     // a quick release falls to the last branch and follows the input back to
                     // false.
                     value = !m_lastCommandValue;
                  }
                  else
                  {
                     // Every other case, including ToggleLastState and the hold modes' remaining
                     // reports, saves the previous status and sets the input's state, which equals
                     // active once Na is excluded. It also stamps the time that the repeat test
                     // measures from.
                     m_lastCommandValue = value;
                     value = gpi.Status == Gpi.State.Off;
                     if (m_inverted)
                     {
                        value = !value;
                     }

                     m_lastRemoveTimer = Stopwatch.GetTimestamp();
                  }

                  SetCurrentStatus(value
                                      ? BoolValueEventArgs.True
                                      : BoolValueEventArgs.False);
               }
            }
         }
      }

      /// <summary>
      /// Builds a single-entry collection and feeds it through OnGpiActivity, so a test goes
      /// through the same inversion and action logic; on maps to the Off state, which counts as
      /// active only without inversion.
      /// </summary>
      public override void
         InvokeTest(bool on)
      {
         var args = 
            new GpiInputEventArgs(new GpiCollection(new Gpi(1, on ? Gpi.State.Off : Gpi.State.On)));
         OnGpiActivity(m_gpiDest, args );
      }

      public override void
         ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
      {
         base.ConfigureFromMemento(memento, owner);

         // Base settings are applied first; action and inversion change only for the GPI memento
         // type, and other types keep the current values.
         if (memento is GpiInputEventSourceHostMemento gpi)
         {
            m_action = gpi.Action;
            m_inverted = gpi.Inverted;
         }
      }

      public override void
         ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
      {
         base.ConfigureFromEventArgs(args, owner);

         if (args is GpiEventSourceSettingsValueEventArgs gpi)
         {
            m_action = gpi.Action;
            m_inverted = gpi.Inverted;
         }
      }

      public override EventModuleHostMemento
         CreateMemento()
      {
         return new GpiInputEventSourceHostMemento(
            m_eventRoutingId,
            m_parentRoutingId,
            m_action,
            m_inverted,
            SourceStatusIsIgnored,
            SourceIsEventTally);
      }

      public override EventModuleSettingsValueEventArgs
         CollateEventArgs()
      {
         return new GpiEventSourceSettingsValueEventArgs(
            m_eventRoutingId,
            m_parentRoutingId,
            IsEnabled,
            CurrentStatusBool,
            m_action,
            m_inverted,
            SourceStatusIsIgnored,
            SourceIsEventTally);
      }

      public override void
         UpdateData(
            int oldMajorVersion,
            int oldMinorVersion)
      {
         // Applies only to data whose stored major.minor is at most 1.1. The branches are
         // exclusive, so a stored 0 ends as Consistent and is not then moved to ToggleLastState,
         // while a stored Consistent becomes ToggleLastState.
         if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
         {
            /**
            * In early versions of the 1.1 development,
            * Consistent was initialized to 0 (instead of 1). We fix it here.
            */
            if (m_action == 0)
            {
               m_action = GpiInputAction.Consistent;
            }

            /**
            * In later versions of the 1.1 development,
            * Toggle was changed to Consistent (and Consistent was 1). Old action 1's
            * need to change to 2.
            */
            else if (m_action == GpiInputAction.Consistent)
            {
               m_action = GpiInputAction.ToggleLastState;
            }
         }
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

      private GpiInputAction m_action;
      private bool m_inverted;
      private GpiSignalDest m_gpiDest;
      private long m_lastRemoveTimer;
      /// <summary>
      /// Status held just before the last fallback branch; the hold modes restore its opposite on
      /// release.
      /// </summary>
      private bool m_lastCommandValue;


      // ---------------
      // Memento
      // ---------------

      [ProtoBuf.ProtoContract]
      public class
         GpiInputEventSourceHostMemento
         : EventSourceHostMemento

      {
         public GpiInputEventSourceHostMemento()
         {
         }

         public GpiInputEventSourceHostMemento(
            int eventRoutingId,
            int parentRoutingId,
            GpiInputAction action,
            bool inverted,
            bool sourceStatusIsIgnored,
            bool sourceIsEventTally
         )
            : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally)
         {
            m_action = action;
            m_inverted = inverted;
         }

         public GpiInputAction Action => m_action;
         public bool Inverted => m_inverted;

         /// <summary>
         /// Tag numbers identify these fields in stored data, so they must stay unchanged for
         /// existing mementos to load.
         /// </summary>
         [ProtoBuf.ProtoMember(1)]
         private readonly GpiInputAction m_action;
         [ProtoBuf.ProtoMember(2)]
         private readonly bool m_inverted;
      }
   }
}
