/*
 * Turns switch events from an event-trigger assigner function into the boolean CurrentStatus of a
 * user key event source. Build gets the function from EventManager by routing id and finds the
 * owning event. Initialise then ties the function's legends to the event name, restricts input and
 * output validity, and subscribes to Triggered. AssignerFunction_Triggered applies m_Action:
 * DurationOne toggles on each press, other actions follow the key, and DurationTwo can keep the
 * status on after a long hold. Destroy undoes every setting Initialise made.
 */
using System;
using System.Linq;
using System.Diagnostics;
using ProtoBuf;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.RalneRen.EventAndFunctionControlManagement;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.RoutingEngine;
using PRIRORA.RalneRen.Routing;
using PRIRORA.AssignerLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    internal class UserKeyEventSourceHost : EventSourceHost
    {
        #region Member Variables

        private UserKeyAction m_Action = UserKeyAction.DurationOne;
        private EventTriggerAssignerFunction assignerFunction;
        /// <summary>
        /// Event whose name is shown as the function's legend; it is set in Initialise even when no
        /// assigner function exists yet.
        /// </summary>
        private Event eventAssignedTo;

        /// <summary>
        /// Stopwatch timestamp of the last status update, used to measure how long the key was held
        /// before a release.
        /// </summary>
        private long m_PressPosition = 0;

        #endregion

        #region Constructors

        public UserKeyEventSourceHost(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            m_Action = UserKeyAction.DurationOne;
        }

        #endregion

        #region Initialisation

        private void Initialise(Event parent)
        {
            if (eventAssignedTo != null)
            {
                // The subscription on a previous event is dropped first, so a changed owner no
                // longer renames the legend.
                eventAssignedTo.NameChanged -= HandleParentNameChange;
            }
            eventAssignedTo = parent;

            if (assignerFunction != null && eventAssignedTo != null)
            {
                eventAssignedTo.NameChanged += HandleParentNameChange;
                // Shows the current name at once, without waiting for the next rename.
                HandleParentNameChange(eventAssignedTo, null);

                assignerFunction.SetInputValidity(InputValidity.PressRelease, updateFunctionName: true);
                assignerFunction.SetOutputValidity(OutputValidity.Press, updateFunctionName: true);

                // Initialise can run more than once through the Configure methods and Build, so
                // any earlier Triggered subscription is removed before adding it again.
                assignerFunction.Triggered -= AssignerFunction_Triggered;
                assignerFunction.Triggered += AssignerFunction_Triggered;
            }
        }

        public override void Build()
        {
            base.Build();

            if (assignerFunction == null)
            {
                // The function is fetched only once and kept until Destroy clears it.
                assignerFunction = EventManager.Instance.CloseOutlineAndJoinDirectory(m_eventRoutingId) as EventTriggerAssignerFunction;
            }

            // Initialise runs from Build only when no event is stored yet, for example when no
            // Configure method has run.
            if (eventAssignedTo == null)
            {
                Event parent = EventManager.Instance.FindEventByRoutingId(m_eventRoutingId);

                if (parent != null)
                {
                    Initialise(parent);
                }
            }
        }
        #endregion

        private void HandleParentNameChange(object sender, EventArgs e)
        {
            if (eventAssignedTo != null && assignerFunction != null)
            {
                // Sender and args are ignored, which is why Initialise can call this with null
                // args.
                assignerFunction.ReplaceLegends(new[] { eventAssignedTo.Name }, true);
            }
        }

        public override void Destroy()
        {
                if (assignerFunction != null)
                {
                    // Restore input and output settings                    

                    assignerFunction.SetOutputValidity(OutputValidity.Plain, updateFunctionName: true);
                    // Plain and Any reverse the Press and PressRelease validity set in Initialise.
                    assignerFunction.SetInputValidity(InputValidity.Any, updateFunctionName: true);

                    assignerFunction.ResetLegends();

                    assignerFunction.Triggered -= AssignerFunction_Triggered;
                    assignerFunction = null;
                }

            // Do this AFTER unwiring to the event....! Otherwise, the event can pass null to HandleParentNameChange
            if (eventAssignedTo != null)
            {                
                eventAssignedTo.NameChanged -= HandleParentNameChange;
                eventAssignedTo = null;
            }

            base.Destroy();
        }

        private void AssignerFunction_Triggered(object sender, EventArgs e)
        {
            SwitchValueEventArgs g = (e as SwitchValueEventArgs);
            // None and Idle values, and any args that are not switch args, leave the status
            // unchanged.
            if ((g != null) && ((g.SwitchValue != SwitchEventType.None) && (g.SwitchValue != SwitchEventType.Idle)))
            {
                bool flag = (g.SwitchValue == SwitchEventType.Press) || (g.SwitchValue == SwitchEventType.LongPress);

                // For DurationOne, releases are ignored and only presses toggle.
                if ((m_Action != UserKeyAction.DurationOne) || flag)
                {
                    bool flag2 = (CurrentStatus is BoolValueEventArgs) && (CurrentStatus as BoolValueEventArgs).BoolValue;                    

                    if (m_Action == UserKeyAction.DurationOne)
                    {
                        flag2 = !flag2;
                    }
                    else
                    {
                        bool flag3 = false;
                        if (!flag)
                        {
                            // PressHoldDuration is treated as milliseconds: with a value of 500
                            // and a frequency of 10,000,000 ticks per second, a hold longer than
                            // 5,000,000 ticks counts as long.
                            flag3 = (Stopwatch.GetTimestamp() - m_PressPosition) > (Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0);
                        }

                        // For DurationTwo, a release after a long hold is skipped, so the status
                        // set by the press stays true; every other case copies the key state and
                        // restarts the timer.
                        if (flag || (m_Action != UserKeyAction.DurationTwo) || !flag3)
                        {
                            flag2 = flag;
                            m_PressPosition = Stopwatch.GetTimestamp();
                        }
                    }

                    CurrentStatus = flag2 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            if (assignerFunction != null)
            {
                // Simulates a press or release through the same path; with DurationOne a test
                // release has no effect.
                AssignerFunction_Triggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);                
            }
        }
        #region Memento    // Designer Persistence
        [ProtoContract]
        public class UserKeyEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// The ProtoMember number defines the serialized layout; only the action is saved.
            /// </summary>
            [ProtoMember(1)]
            private readonly UserKeyAction m_Action;

            public UserKeyEventSourceHostMemento()
            {
            }

            public UserKeyEventSourceHostMemento(int eventRoutingId, int parentRoutingId, UserKeyAction action)
                : base(eventRoutingId, parentRoutingId)
            {
                this.m_Action = action;
            }

            public UserKeyAction Action
            {
                get { return m_Action; }
            }
        }
        #endregion


        #region Configure
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            UserKeyEventSourceHostMemento m = memento as UserKeyEventSourceHostMemento;
            if (m != null)
            {
                // Initialise reuses the owner passed in, replacing any earlier owner and its name
                // subscription.
                Initialise(owner);
                
                m_Action = m.Action;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            UserKeyEventSourceSettingsValueEventArgs TE = args as UserKeyEventSourceSettingsValueEventArgs;
            if (TE != null)
            {
                Initialise(owner);
              
                // The new action applies from the next trigger and does not change the current
                // status.
                m_Action = TE.Action;
            }
        }
        #endregion

        #region Getters & Setters
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new UserKeyEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_Action);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_Action);
        }
        #endregion
    }
}
