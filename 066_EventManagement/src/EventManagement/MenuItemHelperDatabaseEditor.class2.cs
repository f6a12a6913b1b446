/*
 * Drives assigner controls from an event destination that targets one display number of one
 * regularity. Build discards the current controls and falls back to AFV and 0 when the pair is not
 * mapped in the path-number map viewer. Otherwise it creates one EventAssignerControl, assigns it
 * to an "AFVFire" function ID and keeps it in m_eventControls. Fire sends the boolean status,
 * optionally inverted, and then a release to every kept control. Settings arrive through
 * Configure, mementos or settings args, and a map change for the same regularity forces a rebuild
 * once the number stops being mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace EventManagement
{
    internal class AfvEventDestinationHost : EventDestinationHost
    {
        #region Private Members
        private const string k_hostName = "AfvEventDestinationHost";

        /// <summary>
        /// Together with m_displayNumber, this is the target pair, and Build overwrites both with
        /// AFV and 0 whenever the pair is not mapped.
        /// </summary>
        protected AssignerRegularity m_regularity;
        protected int m_displayNumber;
        /// <summary>
        /// When true, Fire sends Off for a true status and On for a false one; it is read on each
        /// Fire, so changing it needs no rebuild.
        /// </summary>
        private bool m_inverted;

        /// <summary>
        /// Build fills this with at most one entry, keyed by the function ID, and Destroy empties
        /// it.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_eventControls =
                        new Dictionary<NetworkFunctionId, EventAssignerControl>();
        #endregion Private Members

        #region Constructor
        public AfvEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) :
            base(eventRoutingId, parentRoutingId, trace)
        {
            // The handler stays attached until PrepareForDeletion removes it, so the viewer's
            // event keeps this host reachable and calling OnMapChanged until then.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }
        #endregion Constructor

        #region Getters
        public AssignerRegularity Regularity
        {
            get { return m_regularity; }
        }

        public int DisplayNumber
        {
            get { return m_displayNumber; }
        }
        #endregion Getters

        #region override EventDestination
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
        }

        /// <summary>
        /// A result of -1 from GetDisplayNumber counts as unmapped, and any other value counts as
        /// mapped.
        /// </summary>
        private bool IsDisplayNumberMapped()
        {
            return (PathNumMapViewer.TheViewer.GetDisplayNumber(m_regularity, m_displayNumber) != -1);
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Changes to other regularities are ignored, and a still-mapped number leaves the
            // controls as they are.
            if (e.Regularity == this.m_regularity)
            {
                if (!IsDisplayNumberMapped())
                {
                    // Build resets the pair to AFV and 0 here, so no control is rebuilt, and the
                    // selected module is then asked to update.
                    Build();
                    Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
                }
            }
        }

        public override void Build()
        {
            // Clearing first means a rebuild never keeps controls from the previous pair, and
            // m_eventControls.Add cannot meet a duplicate key.
            Destroy();

            base.Build();

            if (!IsDisplayNumberMapped())
            {
                m_regularity = AssignerRegularity.AFV;
                m_displayNumber = 0;
            }

            // Nothing is built for AFV itself or for a number below the regularity's Min, so after
            // the fallback to AFV and 0, Fire reaches no control.
            if (m_regularity != AssignerRegularity.AFV && m_displayNumber >= m_regularity.Min())
            {
                var end = m_displayNumber;
                // The array holds a single element, so the loop runs exactly once with i equal to
                // m_displayNumber.
                foreach (var i in new int[] { end })
                {
                    NetworkFunctionId afvId = new NetworkFunctionId(
                        name: "AFVFire",
                        regularity: m_regularity,
                        displayNumber: i,
                        direction: AssignerFunctionLocation.Source,
                        global: AssignerFunctionLocation.Destination);

                    // The object ID is the host name followed by the number; for display number 5
                    // it is "AfvEventDestinationHost5".
                    EventAssignerControl eventControl =
                                    new EventAssignerControl(new ControlId(
                                        objectId: k_hostName + i,
                                        assignerRegularity: AssignerRegularity.AFVCONTROL,
                                        routingId: m_eventRoutingId,
                                        parentRoutingId: m_parentRoutingId));

                    Assigner.TheAssigner.AssignById(eventControl, afvId, AssignerFunctionLocation.Destination);
                    m_eventControls.Add(afvId, eventControl);
                }
            }
        }

        public override void Destroy()
        {
            // Each control gets PrepareForDestroy before the dictionary drops its reference.
            foreach (var entry in m_eventControls.Values)
            {
                entry.PrepareForDestroy();
            }
            m_eventControls.Clear();
            base.Destroy();
        }

        public void Configure(AssignerRegularity regularity, int displayNumber)
        {
            // A rebuild happens only when the pair differs, so repeating the current settings
            // keeps the existing controls.
            if (this.m_regularity != regularity ||
                this.m_displayNumber != displayNumber)
            {
                this.m_displayNumber = displayNumber;
                this.m_regularity = regularity;
                Build();
            }
        }

        /// <summary>
        /// Restore settings from a memento object.
        /// </summary>
        /// <param name="memento">Memento object to restore from</param>
        /// <param name="owner">Parent Event</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            AfvEventDestinationHostMemento m = memento as AfvEventDestinationHostMemento;
            if (m != null)
            {
                // The inverted flag is stored before Configure, because Configure compares and
                // rebuilds only on the regularity and display number.
                m_inverted = m.Inverted;
                Configure(m.Regularity, m.DisplayNumber);
            }
        }

        /// <summary>
        /// Restore settings from event args.
        /// </summary>
        /// <param name="args">Event Args to restore from</param>
        /// <param name="owner">Parent Event</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var eventArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if (eventArgs != null)
            {
                m_inverted = eventArgs.Inverted;
                // The settings args carry the display number in their Regular property.
                Configure(eventArgs.Regularity, eventArgs.Regular);
            }
        }

        /// <summary>
        /// Creates a new memento object containing the critical internal data
        /// that needs to be saved externally.
        /// </summary>
        /// <returns>New memento object</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new AfvEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_displayNumber, m_inverted);
        }

        /// <summary>
        /// Converts the internal data of this Event into EventArgs.  This
        /// is used for sending commands to remote executables.
        /// </summary>
        /// <returns>Command EventArgs containing Event parameters</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(
                eventRoutingId: m_eventRoutingId,
                eventParentRoutingId: m_parentRoutingId,
                assignerRegularity: m_regularity,
                displayNumber: m_displayNumber,
                inverted: m_inverted);
        }

        /// <summary>
        /// Creates an event args that represents this event for the purpose of
        /// duplicating that event.
        /// </summary>
        /// <returns>Command EventArgs for the duplicate</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps the inversion but starts at AFV and 0, so it builds no control
            // until it is given a target.
            return new AfvEventDestinationSettingsValueEventArgs(
                eventRoutingId: m_eventRoutingId,
                eventParentRoutingId: m_parentRoutingId,
                assignerRegularity: AssignerRegularity.AFV,
                displayNumber: 0,
                inverted: m_inverted);
        }
        #endregion override EventDestination

        #region Firing Behavior
        /// <summary>
        /// Sends the current switch state, then a release, to every
        /// assigned control.
        /// </summary>
        protected override void Fire()
        {
            // A status that is not a BoolValueEventArgs sends nothing.
            BoolValueEventArgs bargs = CurrentStatus as BoolValueEventArgs;
            if (bargs != null)
            {
                bool On = bargs.BoolValue;

                if (m_inverted)
                {
                    On = !On;
                }

                foreach (var p in m_eventControls)
                {
                    p.Value.Send(On ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    // Every On or Off is followed straight away by a release on the same control.
                    p.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }
        #endregion Firing Behavior

        #region Memento Data
        /// <summary>
        /// The ProtoMember numbers 1 to 3 are the serialized field tags, so renumbering them makes
        /// earlier saved mementos read into the wrong fields.
        /// </summary>
        [ProtoContract]
        public class AfvEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;
            [ProtoMember(2)]
            private readonly int m_displayNumber;
            [ProtoMember(3)]
            private readonly bool m_inverted;
            /// <summary>
            /// The deserializer uses this parameterless constructor, and the readonly fields are
            /// filled from the tagged members.
            /// </summary>
            public AfvEventDestinationHostMemento()
            {
            }
            public AfvEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int displayNumber, bool inverted) : base(eventRoutingId, parentRoutingId)
            {
                this.m_regularity = regularity;
                this.m_displayNumber = displayNumber;
                this.m_inverted = inverted;
            }

            public AssignerRegularity Regularity
            {
                get { return m_regularity; }
            }

            public int DisplayNumber
            {
                get { return m_displayNumber; }
            }

            public bool Inverted
            {
                get { return m_inverted; }
            }
        }
        #endregion Memento Data
    }
}
