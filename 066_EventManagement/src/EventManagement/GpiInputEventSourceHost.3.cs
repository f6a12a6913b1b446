/*
 * Turns GPI input changes into the boolean status of an event source. Build creates a
 * GpiSignalDest, subscribes OnGpiActivity to its activity and registers it with the local trigger
 * registry, and Destroy undoes those steps; GetRoutable hands the same dest to routing. Each
 * activity reads the first GPI, applies inversion, and runs the configured action through a small
 * state machine. That state machine carries m_previousStatus and m_lastActivationTimestamp from a
 * press to the following release. Action and inversion come in from a memento or settings args and
 * go back out the same way.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Communication;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement {
    class GpiInputEventSourceHost : EventSourceHost {
        // props populated if we are built from a memento
        private GpiInputAction m_action;
        /// <summary>
        /// Status saved on the last edge that took the final branch of OnGpiActivity; Latch and
        /// Momentary releases toggle from it rather than from the current status.
        /// </summary>
        private bool m_previousStatus;
        private bool m_inverted;
        private readonly bool m_isRoutable = true;

        private GpiSignalDest m_signalDest;
        /// <summary>
        /// Stopwatch ticks of the last edge that took that final branch; release edges measure hold
        /// time against it.
        /// </summary>
        private long m_lastActivationTimestamp;

        public GpiInputEventSourceHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource) {
            m_action = GpiInputAction.Activate;
            m_inverted = false;
        }

        protected override string DebugTracableTypeName {
            get { return "GpiInputEventSourceHost"; }
        }

        public override bool IsRoutable {
            get { return m_isRoutable; }
        }

        public override PRIRORA.RoutingEngine.IO.IRoutable GetRoutable() {
            return m_signalDest;
        }

        /// <summary>
        /// Destroy runs first so a repeated Build doesn't leave a second registration or handler on
        /// the old dest.
        /// </summary>
        public override void Build() {
            Destroy();
            base.Build();
            m_signalDest = new GpiSignalDest(m_parentRoutingId, 1);
            m_signalDest.DetectedActivity += OnGpiActivity;
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventSource, m_eventRoutingId) { Dests = new[] { m_signalDest } });
        }

        public override void Destroy() {
            if (m_signalDest != null) {
                // Builds a range with the same sub-host id, routing id and dest that Build
                // registered, so that entry is the one removed.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventSource, m_eventRoutingId) { Dests = new[] { m_signalDest } });
                m_signalDest.DetectedActivity -= OnGpiActivity;
                m_signalDest = null;
            }
            base.Destroy();
        }

        private void OnGpiActivity(object sender, GpiInputEventArgs e) {
            TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");
            if ((((InputDataEventArgs)e).Data is GpiCollection gpis)) {
                // Only the first GPI is read; an empty collection gives null and the edge is
                // ignored, as is an Unknown state.
                var gpi = gpis.GpiList.FirstOrDefault();
                if (gpi != null && gpi.Status != Gpi.State.Unknown) {
                    var isActivation = (!m_inverted ? gpi.Status == Gpi.State.Activate : gpi.Status == Gpi.State.Release);
                    // Held means a release more than PressHoldDuration, taken as milliseconds,
                    // after the last recorded edge: with Frequency 10,000,000 and 500 ms the limit
                    // is 5,000,000 ticks. An activation is never held.
                    bool isHeld = !isActivation && Stopwatch.GetTimestamp() - m_lastActivationTimestamp > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration/1000.0;
                    var status = CurrentStatus as BoolValueEventArgs;
                    bool newStatus = status?.BoolValue ?? false;
                    // Every Activate edge ends in this branch: activations toggle the status and
                    // releases leave it unchanged.
                    if (m_action == GpiInputAction.Activate) {
                        if (isActivation) {
                            newStatus = !newStatus;
                        }
                    } else if (m_action == GpiInputAction.Latch && !isActivation && !isHeld) {
                        // Latch, short release: sets the inverse of the status saved at the press,
                        // so press from false gives true, the quick release keeps true, and the
                        // next press-release pair ends false.
                        newStatus = !m_previousStatus;
                    } else if (m_action == GpiInputAction.Momentary && !isActivation && isHeld) {
                        // Momentary, release after a hold: inverse of the saved status; a short
                        // release falls through and follows the raw level instead.
                        newStatus = !m_previousStatus;
                    } else {
                        // Activations for Latch and Momentary, their remaining releases, and any
                        // other action such as Trigger: status follows the raw level, flipped when
                        // inverted, and the edge time is recorded.
                        m_previousStatus = newStatus;
                        newStatus = (gpi.Status == Gpi.State.Activate);
                        if (m_inverted) {
                            newStatus = !newStatus;
                        }
                        m_lastActivationTimestamp = Stopwatch.GetTimestamp();
                    }
                    SetCurrentStatus(newStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
        }

        public override void InvokeTest(bool on) {
            var testMsgData = new GpiInputEventArgs(new GpiCollection(
                new Gpi(1, on ? Gpi.State.Activate : Gpi.State.Release)));
            // Feeds the real handler a one-GPI collection, so inversion and the action rules apply
            // to tests too.
            OnGpiActivity(m_signalDest, testMsgData);
        }
        #region Serialization

        [ProtoContract()]
        public class GpiInputEventSourceHostMemento : EventSourceHostMemento {
            /// <summary>
            /// The ProtoMember numbers are the serialized field ids and must stay the same for
            /// stored data to load.
            /// </summary>
            [ProtoMember(1)] private readonly GpiInputAction m_action;
            [ProtoMember(2)] private readonly bool m_inverted;

            public GpiInputEventSourceHostMemento() {
            }

            public GpiInputEventSourceHostMemento(int eventRoutingId, int parentRoutingId, GpiInputAction action, bool inverted, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false) {
                m_action = action;
                m_inverted = inverted;
            }

            public GpiInputAction Action {
                get { return m_action; }
            }
            public bool Inverted {
                get { return m_inverted; }
            }
        }


        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner) {
            base.ConfigureFromMemento(memento, owner);
            // A memento of another type configures only the base part.
            if (memento is GpiInputEventSourceHostMemento gpiMemento) {
                m_action = gpiMemento.Action;
                m_inverted = gpiMemento.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner) {
            base.ConfigureFromEventArgs(args, owner);
            if (args is GpiEventSourceSettingsValueEventArgs actionArgs) {
                this.m_action = actionArgs.Action;
                this.m_inverted = actionArgs.Inverted;
            }
        }

        public override EventModuleHostMemento CreateMemento() {
            return new GpiInputEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted, SourceStatusIsIgnored, SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs() {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_action, m_inverted, SourceStatusIsIgnored, SourceIsEventTally);
        }
        #endregion

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion) {
            // Covers data saved at version 1.1 or earlier, such as 0.9 or 1.1 but not 1.2. The
            // else-if keeps an Undefined action from going through Activate to Trigger in one run.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) {
                if (m_action == GpiInputAction.Undefined) {
                    m_action = GpiInputAction.Activate;
                } else if (m_action == GpiInputAction.Activate) {
                    m_action = GpiInputAction.Trigger;
                }
            }
        }
    }
}
