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
    ///
    /// <summary>
    /// Event destination host that generates a GPO output.
    /// </summary>
    ///
    class TemplateEditorDatabaseEditor
        : EventDestinationHost
    {
        #region Variables

        ///
        /// <summary>
        /// Reflects whether this host is routable.
        /// </summary>
        ///
        private readonly bool isRoutable = true;

        ///
        /// <summary>
        /// GPO IO interface.
        /// </summary>
        ///
        private GpiSelriFen gpiSource;

        ///
        /// <summary>
        /// <c>true</c> if the fire latch is already active.
        /// </summary>
        ///
        private bool latchActive;

        #endregion

        #region Properties

        ///
        /// <summary>
        /// Output action.
        /// </summary>
        ///
        private GpiOutputAction action;

        ///
        /// <summary>
        /// <c>true</c> if the output is inverted.
        /// </summary>
        ///
        private bool inverted;

        #endregion

        #region Constructors

        public TemplateEditorDatabaseEditor(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            action = GpiOutputAction.TakeControl;
            inverted = false;
        }

        #endregion

        #region Methods

        ///
        /// <summary>
        /// Returns true if this object is routable.
        /// CAUTION: This must agree with CollateModuleSettings and GetRoutable().
        /// </summary>
        /// <returns></returns>
        ///
        public override bool IsRoutable
        {
            get { return isRoutable; }
        }

        ///
        /// <summary>
        /// Returns this object as an IRoutable for construction of audio property maps.
        /// CAUTION: This cannot be null if IsRoutable is true. It must agree with IsRoutable(),
        /// CollateModuleSettings and GpioEventHost.
        /// </summary>
        /// <returns></returns>
        ///
        public override IRoutable GetRoutable()
        {
            return gpiSource;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            // The GPI source is created with output number 1, and Fire always addresses Gpo 1.
            gpiSource = new GpiSelriFen(m_parentRoutingId, 1);

            // The source is registered as this event's trigger range; Destroy must deregister the
            // same range before the source is discarded.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventHost, m_eventRoutingId)
            {
                Sources = new[] { gpiSource }
            });
        }

        public override void Destroy()
        {
            if (gpiSource != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventHost, m_eventRoutingId)
                {
                    Sources = new[] { gpiSource }
                });
                // Clearing the source lets a repeated Destroy, such as the one at the start of
                // Build, skip the deregistration.
                gpiSource = null;
            }

            base.Destroy();
        }

        protected override void Fire()
        {
            // Off is the "no change" marker: output is generated only when one of the branches
            // below picks a real state.
            var state = Gpo.State.Off;

            if (CurrentStatus is BoolValueEventArgs)
            {
                var boolValue = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // choose hardware state
                if (action == GpiOutputAction.Pulse && boolValue)
                    state = inverted ? Gpo.State.Closed_OutOfRegBypass : Gpo.State.Open_OutOfRegBypass;
                else if (action == GpiOutputAction.TakeControl)
                    state = inverted != boolValue ? Gpo.State.Closed : Gpo.State.Open;
                else if (action == GpiOutputAction.Latch)
                {
                    // if the update state is different to the current state and the update state is Active
                    if (inverted != boolValue)
                        state = latchActive ? Gpo.State.Open : Gpo.State.Closed;
                }
                else if (action == GpiOutputAction.Follow || action == GpiOutputAction.Invert)
                {
                    // XOR of inverted and boolValue: Follow closes only when not inverted, and
                    // Invert closes only when inverted. For example, Follow with inverted=false
                    // and active=true gives Closed.
                    if (inverted != boolValue)
                        state = action == GpiOutputAction.Follow && !inverted ||
                                action == GpiOutputAction.Invert && inverted
                                    ? Gpo.State.Closed
                                    : Gpo.State.Open;
                }
            }

            // if the hardware state has changed
            if (state != Gpo.State.Off)
            {
                TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");

                // gpiSource is set only by Build, so Fire depends on Build having run first.
                gpiSource.GenerateOutput(new GpoCollection(new List<Gpo>() { new Gpo(1, state) }));

                // The latch state tracks the last closed output, so the next Latch trigger toggles
                // it: closed becomes open and open becomes closed.
                latchActive = (state == Gpo.State.Closed || state == Gpo.State.Closed_OutOfRegBypass);
            }
        }
        /// <summary>
        /// Reconfigures this object from an immutable memento.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        ///
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var hostMemento = memento as QueueSerializerDatabaseEditor;
            if (hostMemento != null)
            {
                // Unlike the function host, this does not rebuild; the settings take effect on the
                // next Fire.
                action = hostMemento.ConnectProject;
                inverted = hostMemento.AllocateDockingPane;
            }
        }

        ///
        /// <summary>
        /// Configures this object from event args.
        /// </summary>
        /// <param name="args"></param>
        ///
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var destinationSettings = args as GpiEventDestinationSettingsValueEventArgs;
            if (destinationSettings != null)
            {
                action = destinationSettings.Action;
                inverted = destinationSettings.Inverted;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new QueueSerializerDatabaseEditor(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        public override EventModuleSettingsValueEventArgs
            CollateEventArgs()
        {
            return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        #endregion

        /// <summary>
        /// Upgrades from previos version data where GPI action items were not at the top level with no invert.
        /// </summary>
        /// <param name="oldMajorVersion">The old major version.</param>
        /// <param name="oldMinorVersion">The old minor version.</param>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Only data from a version before 1.2 is upgraded. Legacy Pulse and
            // Latch actions are split into an action and an invert flag: Pulse_Open becomes
            // TakeControl with inverted set.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                if (action == GpiOutputAction.Pulse_Close)
                {
                    action = GpiOutputAction.TakeControl;
                    inverted = false;
                }
                else if (action == GpiOutputAction.Pulse_Open)
                {
                    action = GpiOutputAction.TakeControl;
                    inverted = true;
                }
                else if (action == GpiOutputAction.Latch_Close)
                {
                    action = GpiOutputAction.Pulse;
                    inverted = false;
                }
                else if (action == GpiOutputAction.Latch_Open)
                {
                    action = GpiOutputAction.Pulse;
                    inverted = true;
                }
            }
        }

        #region Nested Classes

        #region Nested type: QueueSerializerDatabaseEditor

        ///
        /// <summary>
        /// Immutable memento containing a GPO event host's state.
        /// </summary>
        ///
        [ProtoContract]
        public class QueueSerializerDatabaseEditor : EventDestinationHostMemento
        {
            #region Variables

            ///
            /// <summary>
            /// Output action.
            /// </summary>
            ///
            [ProtoMember(1)]
            private readonly GpiOutputAction action;

            ///
            /// <summary>
            /// Reflects the inverted state.  Takes affect on a press, and reverses for all actions
            /// contained within a release or on.
            /// </summary>
            ///
            [ProtoMember(2)]
            private readonly bool inverted;

            #endregion

            public QueueSerializerDatabaseEditor()
            {
            }

            public QueueSerializerDatabaseEditor(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }

            public GpiOutputAction ConnectProject
            {
                get { return action; }
            }

            public bool AllocateDockingPane
            {
                get { return inverted; }
            }
        }

        #endregion
        #endregion
    }
}
