/*
 * Drives assigner controls from an event's boolean status. The host keeps a regularity and regular
 * number. On each Update it tears down its previous controls, then assigns one
 * EventAssignerControl to the "AFVFire" network function, but only if the path-number map still
 * has a display number for that pair and the regular is at least the regularity's minimum. Fire
 * sends On or Off, flipped when inverted, followed by Release to every held control. The
 * constructor subscribes to the viewer's MapChanged event, so PrepareForDeletion must run to
 * remove that subscription.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace EventManagement
{
    internal class AfvEventDestinationHost : EventDestinationHost
    {
        private const string TypeName = "AfvEventDestinationHost";

        /// <summary>
        /// Together with m_regular this selects the target network function; Update resets both to
        /// zero when the map gives the pair no display number.
        /// </summary>
        protected AssignerRegularity m_regularity;

        protected int m_regular;

        /// <summary>
        /// When true, Fire sends the opposite of the event's boolean status.
        /// </summary>
        private bool m_inverted;

        /// <summary>
        /// Controls created by the last Update, keyed by the function each was assigned to; Destroy
        /// releases and empties them.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public AfvEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace)
        {
            (PathNumMapViewer.TheViewer).MapChanged += OnMapChanged;
        }

        protected override string DebugTracableTypeName
        {
            get
            {
                return TypeName;
            }
        }

        public AssignerRegularity Regularity
        {
            get
            {
                return m_regularity;
            }
        }

        public int Regular
        {
            get
            {
                return m_regular;
            }
        }

        /// <summary>
        /// The MapChanged handler is removed after the base cleanup, so the viewer stops calling
        /// into this host and no longer keeps it reachable through the delegate.
        /// </summary>
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            (PathNumMapViewer.TheViewer).MapChanged -= OnMapChanged;
        }

        /// <summary>
        /// A result of -1 from GetDisplayNumber is taken to mean the current pair has no display
        /// number.
        /// </summary>
        private bool HasDisplayNumber()
        {
            return (PathNumMapViewer.TheViewer).GetDisplayNumber(m_regularity, m_regular) != -1;
        }

        /// <summary>
        /// Reacts only to changes for this host's own regularity, and only once the current pair
        /// has lost its display number. The update, if allowed, zeroes the pair, and the event
        /// manager is then asked to refresh the selected module so the cleared setting is shown.
        /// </summary>
        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == m_regularity && !HasDisplayNumber())
            {
                UpdateIfAllowed();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        protected override void Update()
        {
            // Teardown comes first so controls from an earlier setting are never left assigned
            // alongside new ones.
            Destroy();
            base.Update();
            // Clearing the pair to 0/0 also makes the next check fail, so no control is created
            // for a pair the map no longer knows.
            if (!HasDisplayNumber())
            {
                m_regularity = 0;
                m_regular = 0;
            }
            // Example: if Min returns 1 for the regularity and the regular is 0, nothing is
            // assigned, m_controls stays empty and Fire sends nothing.
            if (m_regularity != 0 && m_regular >= AssignerRegularityHelper.Min(m_regularity))
            {
                foreach (var regular in new[] { m_regular })
                {
                    NetworkFunctionId functionId = new NetworkFunctionId("AFVFire", m_regularity, regular, 0, (AssignerFunctionLocation)2);
                    // The control id joins the type name and the regular, so regular 3 gives
                    // "AfvEventDestinationHost3".
                    EventAssignerControl control = new EventAssignerControl(new ControlId(TypeName + regular.ToString(), (AssignerRegularity)22, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId, (AssignerFunctionLocation)2);
                    // Dictionary.Add throws on a duplicate key; the Destroy at the start of Update
                    // empties the map, so the single entry added here cannot collide.
                    m_controls.Add(functionId, control);
                }
            }
        }

        /// <summary>
        /// Each control gets PrepareForDestroy before the map is cleared, so a Fire after Destroy
        /// reaches no controls.
        /// </summary>
        public override void Destroy()
        {
            foreach (var control in m_controls.Values)
            {
                control.PrepareForDestroy();
            }
            m_controls.Clear();
            base.Destroy();
        }

        /// <summary>
        /// Only a real change requests an update; setting the same pair again keeps the existing
        /// controls.
        /// </summary>
        public void SetRegular(AssignerRegularity regularity, int regular)
        {
            if (m_regularity != regularity || m_regular != regular)
            {
                m_regular = regular;
                m_regularity = regularity;
                UpdateIfAllowed();
            }
        }

        /// <summary>
        /// Other memento types leave the host unchanged. The inverted flag is applied even when the
        /// pair matches and SetRegular does nothing.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var afvMemento = memento as AfvEventDestinationHostMemento;
            if ((object)afvMemento != null)
            {
                m_inverted = afvMemento.Inverted;
                SetRegular(afvMemento.Regularity, afvMemento.Regular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var afvArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if ((object)afvArgs != null)
            {
                m_inverted = afvArgs.Inverted;
                SetRegular(afvArgs.Regularity, afvArgs.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new AfvEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity, m_regular, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps the enabled, status and inverted settings but gets 0 for
            // regularity and regular, so it starts with no target.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0, m_inverted);
        }

        /// <summary>
        /// The status comes from forceStatusArgs when given, otherwise from CurrentStatus, and a
        /// non-boolean status sends nothing. Example: a true status with m_inverted set sends Off
        /// then Release to each control.
        /// </summary>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            var status = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
            if ((object)status != null)
            {
                bool on = status.BoolValue;
                if (m_inverted)
                {
                    on = !on;
                }
                foreach (var entry in m_controls)
                {
                    entry.Value.Send(on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    entry.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }

        /// <summary>
        /// Serialized snapshot of regularity, regular and the inverted flag. ProtoMember numbers 1
        /// to 3 are the wire tags, so changing them breaks reading stored mementos; the empty
        /// constructor is there for deserialization.
        /// </summary>
        [ProtoContract]
        public class AfvEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;

            [ProtoMember(2)]
            private readonly int m_regular;

            [ProtoMember(3)]
            private readonly bool m_inverted;

            public AfvEventDestinationHostMemento()
            {
            }

            public AfvEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool inverted) : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_inverted = inverted;
            }

            public AssignerRegularity Regularity
            {
                get { return m_regularity; }
            }

            public int Regular
            {
                get { return m_regular; }
            }

            public bool Inverted
            {
                get { return m_inverted; }
            }
        }
    }
}
