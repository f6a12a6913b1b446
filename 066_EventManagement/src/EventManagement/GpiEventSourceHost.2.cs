/*
 * Turns activity on a GPI input into a true or false event status. Build creates a GpiSignalDest
 * on the parent routing id and subscribes to its activity. It also registers the signal in the
 * local trigger IO registry, keyed by the event sub-host flag combined with this event's routing
 * id. Destroy undoes all three, using a range built the same way. OnDetectedActivity reads the
 * first GPI of each notification and, depending on the action and inversion settings, toggles the
 * status, follows the level, or holds it after a long press. UpdateData remaps actions saved by
 * older versions.
 */
using System;
using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using PRIRORA.EventManagement;
using ProtoBuf;
using PRIRORA.NetworkTypes.GpioLib;
using System.Linq;
using PRIRORA.RoutingEngine.IO;


namespace EventManagement
{
    internal class GpiEventSourceHost : EventSourceHost
    {
        private GpiSignalDest m_gpiInput;

        private GpiInputAction m_action = GpiInputAction.ToggleOnly;
        private bool m_inverted = false;

        /// <summary>
        /// Always routable, but GetRoutable returns null before Build and after Destroy.
        /// </summary>
        private readonly bool m_isRoutable = true;

        /// <summary>
        /// Stopwatch timestamp of the last accepted edge, used to measure how long the input was
        /// held.
        /// </summary>
        private long m_startTime;

        public GpiEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace) { }

        public override bool IsRoutable
        {
            get { return m_isRoutable; }
        }

        public override IRoutable GetRoutable()
        {
            return m_gpiInput;
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            m_gpiInput = new GpiSignalDest(m_parentRoutingId, 1);
            m_gpiInput.DetectedActivity += OnDetectedActivity;

            // The registry key ORs SubHostID.Event with this event's routing id.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.Event | (SubHostID)m_eventRoutingId, m_eventRoutingId) { Dests = new[] { m_gpiInput } });
        }

        public override void Destroy()
        {
            if (m_gpiInput != null)
            {
                // Deregistration builds a range equal to the registered one, so the matching entry
                // is removed.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.Event | (SubHostID)m_eventRoutingId, m_eventRoutingId) { Dests = new[] { m_gpiInput } });
                m_gpiInput.DetectedActivity -= OnDetectedActivity;
                m_gpiInput = null;
            }

            base.Destroy();
        }

        private void OnDetectedActivity(object sender, GpiInputEventArgs e)
        {
            TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");

            GpiCollection evt = e.Data as GpiCollection;
            if (evt != null)
            {
                var gpi = evt.GpiList.FirstOrDefault();

                // Notifications with no GPI, or with an Unknown state, leave the status unchanged.
                if (gpi != null && gpi.Status != Gpi.State.Unknown)
                {
                    // The active level is High, or Low when inverted.
                    bool isCorrectGpi = m_inverted ? gpi.Status == Gpi.State.Low : gpi.Status == Gpi.State.High;

                    // In toggle-only mode only the active edge counts; the inactive edge is
                    // ignored.
                    if (m_action == GpiInputAction.ToggleOnly && !isCorrectGpi)
                    {
                        return;
                    }

                    // Status counts as on only if it is a BoolValueEventArgs holding true; any
                    // other status counts as off.
                    bool lastGood = (CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue);

                    if (m_action == GpiInputAction.ToggleOnly)
                    {
                        // Each active edge flips the status, so three presses go false, true,
                        // false, true.
                        lastGood = !lastGood;
                    }
                    else
                    {
                        bool isPersistEvent = false;
                        if (!isCorrectGpi)
                        {
                            // Held long enough when the elapsed ticks exceed Frequency times
                            // PressHoldDuration in seconds; a Frequency of 10,000,000 and a 500 ms
                            // duration need over 5,000,000 ticks.
                            isPersistEvent = ((Stopwatch.GetTimestamp() - m_startTime) > (Stopwatch.Frequency * (MouseTouchSettings.PressHoldDuration / 1000.0)));
                        }

                        // The only case that skips the update is a release after a long hold in
                        // DownUpOnHold mode, so the status stays on until the next press and short
                        // release; every other edge makes the status follow the level.
                        if ((!isCorrectGpi && m_action == GpiInputAction.DownUpOnHold && isPersistEvent) == false)
                        {
                            lastGood = gpi.Status == Gpi.State.High;

                            if (m_inverted)
                            {
                                lastGood = !lastGood;
                            }
                            // Each accepted edge restarts the hold timer, so the next release is
                            // timed from this press.
                            m_startTime = Stopwatch.GetTimestamp();
                        }
                    }
                    CurrentStatus = lastGood ? BoolValueEventArgs.True : BoolValueEventArgs.False;

                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // The test builds one GPI with index 1 at High or Low and runs it through the real
            // handler, which does not read the sender.
            GpiInputEventArgs args = new GpiInputEventArgs(new GpiCollection(new Gpi(1, (on ? Gpi.State.High : Gpi.State.Low))));
            OnDetectedActivity(m_gpiInput, args);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // Configuring does not rebuild; the new action and inversion apply from the next
            // activity.
            GpiEventSourceHostMemento mem = memento as GpiEventSourceHostMemento;
            if (mem != null)
            {
                m_action = mem.Action;
                m_inverted = mem.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            GpiEventSourceSettingsValueEventArgs gpiArgs = args as GpiEventSourceSettingsValueEventArgs;
            if (gpiArgs != null)
            {
                m_action = gpiArgs.Action;
                m_inverted = gpiArgs.Inverted;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new GpiEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Gpi event source default action must be toggle
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Only data saved at version 1.1 or earlier is remapped; for example, 0.9 and 1.1
                // are changed, while 1.2 and 2.0 are left as they are.
                if (m_action == GpiInputAction.DownTriggersOnly)
                {
                    // change action to toggle only
                    m_action = GpiInputAction.ToggleOnly;
                }
                else if (m_action == GpiInputAction.ToggleOnly)
                {
                    // change action to toggle on up / down
                    m_action = GpiInputAction.ToggleUpDown;
                }
            }
        }

        [ProtoContract]
        public class GpiEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// Tags 1 and 2 fix the serialized layout of action and inversion.
            /// </summary>
            [ProtoMember(1)]
            private readonly GpiInputAction action;
            [ProtoMember(2)]
            private readonly bool inverted;
            /// <summary>
            /// Parameterless constructor used when the memento is deserialized.
            /// </summary>
            public GpiEventSourceHostMemento() { }

            public GpiEventSourceHostMemento(int eventRoutingId, int parentRoutingId, GpiInputAction action, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }

            public GpiInputAction Action { get { return action; } }

            public bool Inverted { get { return inverted; } }
        }
    }
}
