using System;

using ProtoBuf;

using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

using TraceEventType = System.Diagnostics.TraceEventType;
using TraceSource = System.Diagnostics.TraceSource;

namespace EventManagement
{
    /// <summary>
    /// Event destination exemplar for a GPO.
    /// </summary>
    internal class VectorLayoutDriveConverter : EventDestinationHost
    {
        #region Members
        /// <summary>
        /// Created by Build and set to null by Destroy; Fire relies on Build having run before it
        /// can send output.
        /// </summary>
        GpiSelriFen selriFen = null;
        /// <summary>
        /// True after the last output sent was Off or PulseOn; Latching reads it to alternate
        /// between Off and On.
        /// </summary>
        bool outputDisabled = false;

        private GpiOutputAction action;
        private bool inverted;
        #endregion
        #region Ctors

        public VectorLayoutDriveConverter(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            action = GpiOutputAction.Momentary;
            inverted = false;
        }
        #endregion
        #region Properties

        protected override string DebugTracableTypeName
        {
            get { return "GpiOutputEventDestinationHost"; }
        }

        /// <summary>
        /// Always reports routable; GetRoutable returns selriFen, which is null before Build and
        /// after Destroy.
        /// </summary>
        public override bool IsRoutable
        {
            get { return true; }
        }
        #endregion
        #region Methods

        public override IRoutable GetRoutable()
        {
            return selriFen;
        }

        public override void Build()
        {
            // Deregisters any earlier selriFen first, so repeated Build calls do not leave an
            // older source registered.
            Destroy();

            base.Build();

            // One selrifen driving output line 1, matching the single Gpo(1, ...) built in
            // Fire.
            selriFen = new GpiSelriFen(m_parentRoutingId, 1);

            // Registered under the Event sub-host and this event routing id; Destroy removes a
            // range built with the same values.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId)
            {
                Sources = new[] { selriFen }
            });
        }

        public override void Destroy()
        {
            if (selriFen != null)
            {
                // The range is rebuilt with the same sub-host, routing id and source as in Build,
                // so it matches the one that was registered.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId)
                {
                    Sources = new[] { selriFen }
                });

                selriFen = null;
            }

            base.Destroy();
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // Unknown means nothing to send; any mode or status that leaves it Unknown produces no output.
            Gpo.State adjustedState = Gpo.State.Unknown;
            if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs bv)
            {
                bool newState = bv.BoolValue;

                switch (action)
                {
                    case GpiOutputAction.Pulse:
                        if (newState)
                        {
                            // Only a true status pulses; inverted selects PulseOn, and
                            // non-inverted selects PulseOff.
                            adjustedState = this.inverted ? Gpo.State.PulseOn : Gpo.State.PulseOff;
                        }
                        break;
                    case GpiOutputAction.Momentary:
                        // The result is On exactly when the status equals inverted; with inverted
                        // false, status false gives On and status true gives Off.
                        adjustedState = (!this.inverted ^ newState) ? Gpo.State.On : Gpo.State.Off;
                        break;
                    case GpiOutputAction.Latching:
                        // Reacts only when the status differs from inverted, then alternates: with
                        // outputDisabled starting false, the first trigger sends Off, which sets
                        // outputDisabled, so the next trigger sends On.
                        if (this.inverted != newState)
                        {
                            adjustedState = outputDisabled ? Gpo.State.On : Gpo.State.Off;
                        }
                        break;
                    case GpiOutputAction.TurnOff:
                    case GpiOutputAction.TurnOn:
                        if (this.inverted != newState)
                        {
                            // Off for non-inverted TurnOff or inverted TurnOn, On otherwise; for
                            // example, TurnOn with inverted false reacts to a true status and
                            // sends On.
                            adjustedState = (action == GpiOutputAction.TurnOff && !this.inverted) || (action == GpiOutputAction.TurnOn && this.inverted) ?
                                Gpo.State.Off :
                                Gpo.State.On;
                        }
                        break;
                }
            }
            if (adjustedState != Gpo.State.Unknown)
            {
                TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");

                selriFen.GenerateOutput(new GpoCollection(new System.Collections.Generic.List<Gpo>
                { new Gpo(1, adjustedState) }));

                // Recorded after every state sent, so Latching alternates relative to the last
                // output of any action, not only its own.
                outputDisabled = adjustedState == Gpo.State.Off || adjustedState == Gpo.State.PulseOn;
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // Only action and inverted are restored; mementos of other types are ignored.
            if (memento is SelectionStreamDriveConverter settings)
            {
                this.action = settings.Action;
                this.inverted = settings.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            if (args is GpiEventDestinationSettingsValueEventArgs eventSettings)
            {
                this.action = eventSettings.Action;
                this.inverted = eventSettings.Inverted;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new SelectionStreamDriveConverter(m_eventRoutingId, m_parentRoutingId, this.action, this.inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Adds the enabled flag and the current boolean status to the two persisted settings
            // for reporting.
            return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, this.action, this.inverted);
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Only data saved at version 1.1 or earlier, as in the function destination.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // The else-if chain remaps each saved action once, so a Latching value turned into
                // Momentary is not then turned into Pulse. Unknown becomes Momentary, Latching
                // becomes inverted Momentary, Momentary becomes Pulse, and Pulse becomes inverted
                // Pulse.
                if (this.action == GpiOutputAction.Unknown)
                {
                    this.action = GpiOutputAction.Momentary;
                    this.inverted = false;
                }
                else if (this.action == GpiOutputAction.Latching)
                {
                    this.action = GpiOutputAction.Momentary;
                    this.inverted = true;
                }
                else if (this.action == GpiOutputAction.Momentary)
                {
                    this.action = GpiOutputAction.Pulse;
                    this.inverted = false;
                }
                else if (this.action == GpiOutputAction.Pulse)
                {
                    this.action = GpiOutputAction.Pulse;
                    this.inverted = true;
                }
            }
        }
        #endregion
        #region Types

        /// <summary>
        /// Memento for object settings.
        /// </summary>
        [ProtoContract]
        public class SelectionStreamDriveConverter : EventDestinationHostMemento
        {
            /// <summary>
            /// ProtoMember numbers are the protobuf wire tags; changing them would make saved
            /// mementos load into the wrong fields.
            /// </summary>
            [ProtoMember(1)]
            readonly GpiOutputAction action;
            [ProtoMember(2)]
            readonly bool inverted;

            // Default ctor is required by ProtoBuf.
            public SelectionStreamDriveConverter() : base()
            {
            }

            public SelectionStreamDriveConverter(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted) : base(eventRoutingId, parentRoutingId)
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
        }
        #endregion
    }
}
