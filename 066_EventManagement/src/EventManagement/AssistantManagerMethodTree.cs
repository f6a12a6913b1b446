/*
 * Turns boolean event status into states on a single general-purpose output through a selriFen
 * that it creates and registers as a trigger source. Build replaces the selriFen and registers it,
 * Destroy deregisters it, and GetRoutable hands out that same instance, so routing only sees it
 * between Build and Destroy. Fire maps the status, the configured action and the inverted flag to
 * one output state, and remembers whether it last drove the line low for the toggling mode.
 * Settings arrive from a StoreSetMethodTree memento or from settings event args, and UpdateData
 * remaps actions stored by data versions up to 1.1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
namespace EventManagement
{
    /// <summary>
    /// Event destination that drives a single general-purpose output line through its own routable
    /// selrifen.
    /// </summary>
    class AssistantManagerMethodTree : EventDestinationHost
    {
        private PRIRORA.GpiIO.GpiSelriFen selriFen;
        /// <summary>
        /// Set after each output that is actually sent; it starts false, so the first ImpulseLow
        /// toggle sends Low.
        /// </summary>
        private bool lastOutputLow;
        private GpiOutputAction action;
        private bool inverted;
        private readonly bool isRoutable = true;
        public AssistantManagerMethodTree(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Starts as ImpulseHigh and not inverted, the same pair UpdateData assigns when old
            // data holds the enum's default action.
            action = GpiOutputAction.ImpulseHigh;
            inverted = false;
        }
        protected override string DebugTracableTypeName => "GpiOutputEventDestinationHost";
        public override bool IsRoutable => isRoutable;
        public override IRoutable GetRoutable()
        {
            // Null before Build and after Destroy.
            return selriFen;
        }
        public override void Build()
        {
            // Destroy first deregisters and drops any selriFen from an earlier Build, so repeated
            // Build calls leave a single registration.
            Destroy();
            base.Build();
            selriFen = new GpiSelriFen(m_parentRoutingId, 1);
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventManagement, m_eventRoutingId)
            {
                Sources = new GpiSelriFen[]
                {
                    selriFen
                }
            });
        }
        public override void Destroy()
        {
            if (selriFen is not null)
            {
                // The range built here carries the same sub-host, routing id and source that Build
                // registered.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventManagement, m_eventRoutingId)
                {
                    Sources = new GpiSelriFen[]
                    {
                        selriFen
                    }
                });
                selriFen = null;
            }
            base.Destroy();
        }
        protected override void Fire()
        {
            // Unknown means send nothing; it stays so when the status isn't a BoolValueEventArgs
            // or no branch below picks a state.
            Gpo.State state = Gpo.State.Unknown;
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool boolvalue = (CurrentStatus as BoolValueEventArgs).BoolValue;
                // With PulseHigh and a false value this test fails and no later branch matches
                // PulseHigh, so a false value sends nothing.
                if (action == GpiOutputAction.PulseHigh & boolvalue)
                {
                    state = inverted ? Gpo.State.PulseLow : Gpo.State.PulseHigh;
                }
                else if (action == GpiOutputAction.ImpulseHigh)
                {
                    // Follows the value on every call: not inverted, true gives Low and false
                    // gives High; inverted flips both.
                    state = ((inverted == boolvalue) ? Gpo.State.High : Gpo.State.Low);
                }
                else if (action == GpiOutputAction.ImpulseLow)
                {
                    // Toggles only when the value differs from inverted, e.g. not inverted and
                    // true; after a Low it sends High, otherwise Low.
                    if (inverted != boolvalue)
                    {
                        state = (lastOutputLow ? Gpo.State.High : Gpo.State.Low);
                    }
                }
                else if (action == GpiOutputAction.ErrorHigh || action == GpiOutputAction.ErrorLow)
                {
                    if (inverted != boolvalue)
                    {
                        // Sends a state only on the active value; ErrorHigh not inverted and
                        // ErrorLow inverted give Low, the other two combinations give High.
                        state = (((action == GpiOutputAction.ErrorHigh && !inverted) || (action == GpiOutputAction.ErrorLow && inverted)) ? Gpo.State.Low : Gpo.State.High);
                    }
                }
            }
            if (state != Gpo.State.Unknown)
            {
                TraceEvent(TraceEventType.Information, 0, "Generating GPO Output", Array.Empty<object>());
                selriFen.GenerateOutput(new GpoCollection(new List<Gpo>
                {
                    new Gpo(1, state)
                }));
                // Pulse outputs count too, so a PulseLow also leaves lastOutputLow true.
                lastOutputLow = (state == Gpo.State.Low || state == Gpo.State.PulseLow);
            }
        }
        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            // A memento of any other type is ignored and the current settings stay.
            StoreSetMethodTree methodTree = memento as StoreSetMethodTree;
            if (methodTree is not null)
            {
                action = methodTree.EditToolbox;
                inverted = methodTree.AllocateEditor;
            }
        }
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            GpiEventDestinationSettingsValueEventArgs gpiEventDestinationSettingsValueEventArgs = args as GpiEventDestinationSettingsValueEventArgs;
            if (gpiEventDestinationSettingsValueEventArgs is not null)
            {
                action = gpiEventDestinationSettingsValueEventArgs.Action;
                inverted = gpiEventDestinationSettingsValueEventArgs.Inverted;
            }
        }
        public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new StoreSetMethodTree(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Applies only to data from versions up to 1.1, such as 0.x, 1.0 or 1.1, not 1.2 or
            // 2.0.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Each branch returns, so an action is remapped once; without the returns
                // ImpulseLow would become ImpulseHigh and then PulseHigh. Checking the default
                // first means it wins if it equals a later value.
                if (action == default(GpiOutputAction))
                {
                    action = GpiOutputAction.ImpulseHigh;
                    inverted = false;
                    return;
                }
                if (action == GpiOutputAction.ImpulseLow)
                {
                    action = GpiOutputAction.ImpulseHigh;
                    inverted = true;
                    return;
                }
                if (action == GpiOutputAction.ImpulseHigh)
                {
                    action = GpiOutputAction.PulseHigh;
                    inverted = false;
                    return;
                }
                // An old PulseHigh keeps its action and becomes inverted.
                if (action == GpiOutputAction.PulseHigh)
                {
                    action = GpiOutputAction.PulseHigh;
                    inverted = true;
                }
            }
        }
        /// <summary>
        /// Persists only the action and inverted flag as protobuf members 1 and 2; the routing ids
        /// are passed to the base memento.
        /// </summary>
        [ProtoContract]
        public class StoreSetMethodTree : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly GpiOutputAction action;
            [ProtoMember(2)]
            private readonly bool inverted;
            /// <summary>
            /// Parameterless constructor for protobuf-net to create instances while deserializing.
            /// </summary>
            public StoreSetMethodTree()
            {
            }
            public StoreSetMethodTree(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted) : base(eventRoutingId, parentRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }
            public GpiOutputAction EditToolbox => action;
            public bool AllocateEditor => inverted;
        }
    }
}
