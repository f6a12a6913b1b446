/*
 * Drives a single general-purpose output from a boolean event status. Build creates a GpiSelriFen
 * for the parent routing id and registers it with the local trigger IO registry under this event's
 * routing id. Destroy deregisters it, and GetRoutable hands out whichever instance is current.
 * Fire turns the status into an output state from the configured action and inverted flag, sends
 * it through the selrifen, and records whether the line was left high so Toggle can flip it next
 * time. UpdateData remaps actions stored by older versions.
 */
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using System.Collections.Generic;
using ProtoBuf;
using System.Diagnostics;

namespace EventManagement
{
    class GpiOutputEventDestinationHost : PRIRORA.EventManagement.EventDestinationHost
    {
        #region Private Members

        /// <summary>
        /// Created by Build and set to null by Destroy; Fire and GetRoutable use whichever instance
        /// is current.
        /// </summary>
        private GpiSelriFen m_selriFen;

        /// <summary>
        /// Updated only when Fire actually sends a state; Toggle reads it to choose the opposite
        /// level.
        /// </summary>
        private bool m_lastOutputHigh = false;  // last output state is lo
        private GpiOutputAction m_action;
        /// <summary>
        /// Reverses the sense of each action in Fire.
        /// </summary>
        private bool m_inverted;

        /// <summary>
        /// Always routable, so GetRoutable hands out the selrifen created in Build.
        /// </summary>
        private readonly bool m_isRoutable = true;

        #endregion

        #region Construction / Destruction

        public GpiOutputEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            m_action = GpiOutputAction.Raise;
            m_inverted = false;
        }

        #endregion

        #region IEventModuleHostModel Members

        protected override string DebugTracableTypeName
        {
            get { return "GpiOutputEventDestinationHost"; }
        }

        public override bool IsRoutable
        {
            get { return m_isRoutable; }
        }

        public override IRoutable GetRoutable()
        {
            // Returns null before Build runs and after Destroy.
            return m_selriFen;
        }

        /// <summary>
        /// Creates a fresh one-output selrifen and registers it for this event's routing id.
        /// Destroy runs first so that the earlier source is deregistered before it is replaced.
        /// </summary>
        public override void Build()
        {
            Destroy();
            base.Build();

            m_selriFen = new GpiSelriFen(m_parentRoutingId, 1);
            // The range is keyed by the base block and this event's routing id; Destroy builds a
            // matching range with the same source to deregister it.
            PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.RegisterRange(new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.BaseBlock,
                                                                                                              m_eventRoutingId)
            { Sources = new GpiSelriFen[] { m_selriFen } });
        }

        public override void Destroy()
        {
            // Skipped when nothing is registered, so Destroy can run before any Build, as Build
            // itself does on its first call.
            if (m_selriFen != null)
            {
                PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.DeregisterRange(new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.BaseBlock,
                                                                                                                  m_eventRoutingId)
                { Sources = new GpiSelriFen[] { m_selriFen } });
                m_selriFen = null;
            }
            base.Destroy();
        }

        protected override void Fire()
        {
            // ZeroImpedance here means "send nothing": any case that leaves it unchanged produces
            // no output and leaves m_lastOutputHigh as it was.
            Gpo.State outputState = Gpo.State.ZeroImpedance;
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // Pulse acts only on a true status, giving PulseHI normally and PulseLO when
                // inverted; a false status sends nothing.
                if (m_action == GpiOutputAction.Pulse && value)
                {
                    outputState = m_inverted ? Gpo.State.PulseLO : Gpo.State.PulseHI;
                }
                else if (m_action == GpiOutputAction.Raise)
                {
                    // Raise follows the status through XOR. True, not inverted gives Hi. True,
                    // inverted gives Lo. False, inverted gives Hi. False, not inverted gives Lo.
                    outputState = m_inverted ^ value ? Gpo.State.Hi : Gpo.State.Lo;
                }
                else if (m_action == GpiOutputAction.Toggle)
                {
                    // Toggle acts only when the status differs from the inverted flag (true when
                    // not inverted, false when inverted), and then drives the opposite of the last
                    // recorded level.
                    if (m_inverted != value)
                    {
                        outputState = m_lastOutputHigh ? Gpo.State.Lo : Gpo.State.Hi;
                    }
                }
                else if ((m_action == GpiOutputAction.RaisedWhileTrue) ||
                         (m_action == GpiOutputAction.LoweredWhileTrue))
                {
                    // Same gate as Toggle. RaisedWhileTrue drives Hi and LoweredWhileTrue drives
                    // Lo when not inverted, and inverting swaps them. For example,
                    // LoweredWhileTrue, inverted, with a false status gives Hi. When the gate
                    // fails, nothing is sent.
                    if (m_inverted != value)
                    {
                        outputState = (m_action == GpiOutputAction.RaisedWhileTrue && !m_inverted) ||
                            (m_action == GpiOutputAction.LoweredWhileTrue && m_inverted) ? Gpo.State.Hi : Gpo.State.Lo;
                    }
                }
            }
            if (outputState != Gpo.State.ZeroImpedance)
            {
                TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");
                m_selriFen.GenerateOutput(new GpoCollection(new List<Gpo>() { new Gpo(1, outputState) }));

                // Hi and PulseLO count as a high line afterwards; Lo and PulseHI count as low.
                m_lastOutputHigh = (outputState == Gpo.State.Hi || outputState == Gpo.State.PulseLO);
            }
        }

        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            // Only action and inverted are restored from a memento of this type; other types are
            // ignored.
            GpiOutputEventDestinationHostMemento m = memento as GpiOutputEventDestinationHostMemento;
            if (m != null)
            {
                m_action = m.Action;
                m_inverted = m.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Base settings are applied before action and inverted; args of another type stop
            // after this call.
            base.ConfigureFromEventArgs(args, owner);
            GpiEventDestinationSettingsValueEventArgs a = args as GpiEventDestinationSettingsValueEventArgs;
            if (a != null)
            {
                m_action = a.Action;
                m_inverted = a.Inverted;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new GpiOutputEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
                                                          CurrentStatusBool, m_action, m_inverted);
        }
        #endregion

        #region Public Methods

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Earlier versions included ambiguous settings for toggle and inverted toggle
            // New definition:
            // Raise = pass through a high state
            // Lower = invert and pass through a high state
            // RaiseWhileTrue = Raise while signal is true
            // LowerWhileTrue = Lower while signal is true
            // Pulse = generate a one time high pulse when signal is true
            // Toggle = flip voltage when signal goes from false to true
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Runs for data saved at version 1.1 or earlier. The else-if chain remaps each
                // stored action exactly once, so an old Toggle becomes an inverted Raise and is
                // not then turned into Pulse by the Raise branch below. An old Pulse stays Pulse
                // but becomes inverted.
                if (m_action == GpiOutputAction.Undefined)
                {
                    m_action = GpiOutputAction.Raise;
                    m_inverted = false;
                }
                else if (m_action == GpiOutputAction.Toggle)
                {
                    m_action = GpiOutputAction.Raise;
                    m_inverted = true;
                }
                else if (m_action == GpiOutputAction.Raise)
                {
                    m_action = GpiOutputAction.Pulse;
                    m_inverted = false;
                }
                else if (m_action == GpiOutputAction.Pulse)
                {
                    m_action = GpiOutputAction.Pulse;
                    m_inverted = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Serialized with protobuf-net. The ProtoMember numbers identify each field in stored
        /// data, so changing or reusing a number would stop earlier mementos from reading back
        /// correctly.
        /// </summary>
        [ProtoContract]
        public class GpiOutputEventDestinationHostMemento : PRIRORA.EventManagement.EventDestinationHost.EventDestinationHostMemento
        {
            #region Private Attributes
            [ProtoMember(1)]
            private readonly GpiOutputAction m_action;
            [ProtoMember(2)]
            private readonly bool m_inverted;

            #endregion

            #region Construction / Destruction
            /// <summary>
            /// Parameterless constructor that protobuf-net uses to create the instance during
            /// deserialization.
            /// </summary>
            public GpiOutputEventDestinationHostMemento()
            {
            }

            public GpiOutputEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                m_action = action;
                m_inverted = inverted;
            }
            #endregion

            #region Public Properties

            public GpiOutputAction Action
            {
                get
                {
                    return m_action;
                }
            }
            public bool Inverted
            {
                get
                {
                    return m_inverted;
                }
            }

            #endregion
        }

    }
}
