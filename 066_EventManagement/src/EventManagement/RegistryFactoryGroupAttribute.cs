/*
 * Drives general-purpose output 1 from boolean event status. Build creates a GPI selrifen for the
 * parent routing id and registers it under the GPI sub-host and this event routing id, and Destroy
 * deregisters it. Fire combines the incoming value with the configured action and inverted flag to
 * choose an output state, sends it, and records whether the line was left low. That record is read
 * back by the toggling action. UpdateData converts action and inversion settings saved by versions
 * up to 1.1 into their current equivalents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

using PRIRORA.EventManagement;

using GpoLib = PRIRORA.NetworkTypes.GpioLib;

namespace EventManagement
{
    /// <summary>
    /// Event action that drives general-purpose output line 1 through a GPI selrifen
    /// registered under this routing id.
    /// </summary>
    internal class RegistryFactoryGroupAttribute : EventDestinationHost
    {
        GpiSelriFen gpiSource = null;
        /// <summary>
        /// Whether the last state written was Low or Off. It starts false, so the first SetLow
        /// toggle drives the line Low.
        /// </summary>
        bool lastOutputLow = false;

        private GpiOutputAction action = GpiOutputAction.SetHigh;
        private bool inverted = false;

        private readonly bool isRoutable = true;

        public RegistryFactoryGroupAttribute(int destinationHostId, int eventRoutingId, SeverityTraceSource traceSource)
            : base(destinationHostId, eventRoutingId, traceSource)
        {
            action = GpiOutputAction.SetHigh;
                inverted = false;
        }

        public override bool IsRoutable
        {
            get
            {
                return isRoutable;
            }
        }

        public override IRoutable GetRoutable()
        {
            return gpiSource;
        }

        public override void Build()
        {
            // Tears down first so that calling Build again replaces the registered source rather
            // than adding a second one.
            Destroy();

            base.Build();

            // Output line number 1 matches the single Gpo that Fire sends.
            gpiSource = new GpiSelriFen(m_parentRoutingId, 1);
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.GPI, m_eventRoutingId) { Sources = new ITriggerSelriFen[] { gpiSource } });
        }

        public override void Destroy()
        {
            if (gpiSource != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.GPI, m_eventRoutingId) { Sources = new ITriggerSelriFen[] { gpiSource } });
                gpiSource = null;
            }

            base.Destroy();
        }

        protected override void Fire()
        {
            // None means no output for this status. States are only sent when a branch below picks
            // one.
            GpoLib.Gpo.State state = GpoLib.Gpo.State.None;

            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // Pulses only on a true value: On normally, or Off when inverted. A false value
                // with this action reaches none of the later branches and sends nothing.
                if (action == GpiOutputAction.PulseLevelHigh && value)
                {
                    state = inverted ? GpoLib.Gpo.State.Off : GpoLib.Gpo.State.On;
                }
                else if (action == GpiOutputAction.SetHigh)
                {
                    // For example, with inverted false, a true value gives !false ^ true = false,
                    // so Low, and a false value gives High. Setting inverted swaps both results.
                    state = (!inverted ^ value) ? GpoLib.Gpo.State.High : GpoLib.Gpo.State.Low;
                }
                else if (action == GpiOutputAction.SetLow)
                {
                    if (inverted != value)
                    {
                        // Toggles the line whenever the value differs from inverted, taking the
                        // opposite of the level last written. With inverted false, each true event
                        // flips the line and false events do nothing.
                        state = (lastOutputLow) ? GpoLib.Gpo.State.High : GpoLib.Gpo.State.Low;
                    }
                }
                else if (action == GpiOutputAction.PulseCornerPositive || action == GpiOutputAction.PulseCornerNegative)
                {
                    if (inverted != value)
                    {
                        // For example, PulseCornerPositive with inverted false on a true value
                        // drives Low. PulseCornerNegative with inverted false on a true value
                        // drives High.
                        state = ((action == GpiOutputAction.PulseCornerPositive && !inverted) || (action == GpiOutputAction.PulseCornerNegative && inverted)) ? GpoLib.Gpo.State.Low : GpoLib.Gpo.State.High;
                    }
                }
            }

            if (state != GpoLib.Gpo.State.None)
            {
                TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");
                gpiSource.GenerateOutput(new GpoLib.GpoCollection(new List<GpoLib.Gpo>() { new GpoLib.Gpo(1, state) }));
                // Off counts as low here, so a pulse that ends Off also sets up the next SetLow
                // toggle to go High.
                lastOutputLow = (state == GpoLib.Gpo.State.Low || state == GpoLib.Gpo.State.Off);
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            DeviceStreamGroupAttribute mem = memento as DeviceStreamGroupAttribute;
            if (mem != null)
            {
                action = mem.ReducePackage;
                inverted = mem.InsertMemory;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            GpiEventDestinationSettingsValueEventArgs gpiArgs = args as GpiEventDestinationSettingsValueEventArgs;
            if (gpiArgs != null)
            {
                action = gpiArgs.Action;
                inverted = gpiArgs.Inverted;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new DeviceStreamGroupAttribute(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Transition from 1.1 to 1.2
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Each setting is remapped at most once because the branches are exclusive. For
                // example, SetLow becomes SetHigh with inversion and is not then turned into
                // PulseLevelHigh. Version 1.0 qualifies, since its minor 0 is at most 1, and
                // version 1.2 does not.
                if (action == GpiOutputAction.Off)
                {
                    action = GpiOutputAction.SetHigh;
                    inverted = false;
                }
                else if (action == GpiOutputAction.SetLow)
                {
                    action = GpiOutputAction.SetHigh;
                    inverted = true;
                }
                else if (action == GpiOutputAction.SetHigh)
                {
                    action = GpiOutputAction.PulseLevelHigh;
                    inverted = false;
                }
                else if (action == GpiOutputAction.PulseLevelHigh)
                {
                    action = GpiOutputAction.PulseLevelHigh;
                    inverted = true;
                }
            }
        }

        /// <summary>
        /// DeviceStreamGroupAttribute GPI destination memento.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class DeviceStreamGroupAttribute : EventDestinationHostMemento
        {
            /// <summary>
            /// Protobuf field 1, read back through ReducePackage.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly GpiOutputAction action;

            /// <summary>
            /// Protobuf field 2, read back through InsertMemory.
            /// </summary>
            [ProtoBuf.ProtoMember(2)]
            private readonly bool inverted;

            public DeviceStreamGroupAttribute()
            {
            }

            public DeviceStreamGroupAttribute(int destinationHostId, int eventRoutingId,
                GpiOutputAction action, bool inverted)
                : base(destinationHostId, eventRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }

            public GpiOutputAction ReducePackage
            {
                get
                {
                    return action;
                }
            }

            public bool InsertMemory
            {
                get
                {
                    return inverted;
                }
            }
        }
    }
}
