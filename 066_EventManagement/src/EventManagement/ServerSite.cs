/*
 * Acts as an event destination that turns a boolean driving status into a state for
 * general-purpose output 1 and sends it through a GPI source it owns. Build replaces any previous
 * source with a new one for the parent routing id and registers it with the local trigger registry
 * under this event's routing id; Destroy deregisters it. In Fire, the action and the inversion
 * flag decide whether to pulse, track the status level, or switch to the opposite of the last
 * state sent, which is remembered for that case. Configuration comes from a ProjectStream memento
 * or settings args, and UpdateData converts actions from older saves into an action plus an
 * inversion flag.
 */
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.GpioLib;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.IO;
using System;
using PRIRORA.ConsoleIO;

namespace EventManagement
{
    /// <summary>
    /// Event destination that drives general-purpose output 1 through its own selrifen.
    /// </summary>
    class ServerSite : EventDestinationHost
    {
        private GpiSelriFen gpiSource;
        /// <summary>
        /// True after an open state or a low-high pulse was sent; the Follow action reads it to
        /// pick the opposite state.
        /// </summary>
        private bool lastOutputActive;
        private GpiOutputAction action;
        private bool inverted;

        public ServerSite(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            action = GpiOutputAction.TakeAction;
            inverted = false;
        }

        public override IRoutable GetRoutable()
        {
            return gpiSource;
        }
        public override void Build()
        {
            // Destroy runs first so that a rebuild deregisters the old source before registering
            // the new one.
            Destroy();      // clean up anything that might have been previously formed.

            base.Build();
            gpiSource = new GpiSelriFen(m_parentRoutingId);
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(Application.Identity, m_eventRoutingId) { Sources = new [] { gpiSource } });
        }
        public override void Destroy()
        {
            if (gpiSource != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(Application.Identity, m_eventRoutingId) { Sources = new [] { gpiSource } });
                gpiSource = null;
            }
            base.Destroy();
        }
        protected override void Fire()
        {
            // Invalid means nothing is sent. It stays Invalid when the status is not boolean or no
            // action case matches.
            Gpo.State outputState = Gpo.State.Invalid;
            
            // For TakeAction when not inverted, true gives true XOR true = false, so GpoOpen, and
            // false gives GpoClose; inverted reverses both. Follow acts only when the status
            // differs from the inverted flag, for example true when not inverted. It then sends
            // GpoClose after an open and GpoOpen otherwise.
            if (CurrentStatus is BoolValueEventArgs)                // make sure its a Bool as we should be driven by a Control Value Update
            {
                bool status = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // A pulse is sent only on a true status, and the inverted flag picks the low-high
                // pulse instead of the high-low one.
                if ((action == GpiOutputAction.OutputPulse) && (status != false))
                    outputState = (inverted) ? Gpo.State.PulseLowPulseHigh : Gpo.State.PulseHighPulseLow;
                else if (action == GpiOutputAction.TakeAction)
                    outputState = ((!inverted) ^ status) ? Gpo.State.GpoClose : Gpo.State.GpoOpen;
                else if ((action == GpiOutputAction.Follow) && (inverted != status))       // force a change if we've been configured differently
                    outputState = (lastOutputActive) ? Gpo.State.GpoClose : Gpo.State.GpoOpen;
            }
            if (outputState != Gpo.State.Invalid) 
            {
                // Build must have run first, since gpiSource is used here without a null check;
                // only output number 1 is addressed.
                gpiSource.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, outputState) }));
                // A high-low pulse and GpoClose both count as inactive, so after either of them
                // Follow's next output is GpoOpen.
                lastOutputActive = ((outputState == Gpo.State.GpoOpen) || (outputState == Gpo.State.PulseLowPulseHigh));
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            ProjectStream remoteDestinationMemento = memento as ProjectStream;
            if (remoteDestinationMemento != null)
            {
                // The settings apply at the next Fire. The source does not depend on them, so no
                // rebuild is done.
                action = remoteDestinationMemento.Action;
                inverted = remoteDestinationMemento.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            GpiEventDestinationSettingsValueEventArgs remoteDestinationArgs = args as GpiEventDestinationSettingsValueEventArgs;
            if (remoteDestinationArgs != null)
            {
                action = remoteDestinationArgs.Action;
                inverted = remoteDestinationArgs.Inverted;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new ProjectStream(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            GpiEventDestinationSettingsValueEventArgs newArgs = new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, action, inverted);
            return newArgs;
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // For example, saves from 1.1 and 0.5 are remapped, and a save from 1.2 is not.
            if ((oldMajorVersion < 1) || ((oldMajorVersion == 1) && (oldMinorVersion <= 1)))       // settings saved by V1.1 or earlier
            {
                // Each action found in older saves becomes a current action plus the inverted
                // flag; for example, OutputTallyInverted becomes TakeAction with inverted true.
                // All other actions keep their saved inversion.
                if (action == GpiOutputAction.OutputTally)
                {
                    action = GpiOutputAction.TakeAction;
                    inverted = false;
                }
                else if (action == GpiOutputAction.OutputTallyInverted)
                {
                    action = GpiOutputAction.TakeAction;
                    inverted = true;
                }
                else if (action == GpiOutputAction.OutputTakeNPulse)
                {
                    action = GpiOutputAction.OutputPulse;
                    inverted = false;
                }
                else if (action == GpiOutputAction.OutputTakeNPulseInverted)
                {
                    action = GpiOutputAction.OutputPulse;
                    inverted = true;
                }
            }
        }

        /// <summary>
        /// Protobuf contract for the action and inversion flag, under member numbers 1 and 2. The
        /// parameterless constructor serves deserialization, and the numbers must stay fixed for
        /// saved data to load.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ProjectStream : EventDestinationHostMemento
        {
            public ProjectStream() {}
            public ProjectStream(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }
            public GpiOutputAction Action
            {
                get { return action; }
            }
            public bool Inverted
            {
                get { return inverted; }
            }

            [ProtoBuf.ProtoMember(1)]
            private readonly GpiOutputAction action;
            [ProtoBuf.ProtoMember(2)]
            private readonly bool inverted;
        }
    }
}
