/*
 * Turns an event's boolean status into switch commands on one assigned network function. The host
 * holds a regularity and a number. Build creates one EventAssignerControl for that pair through
 * the Assigner and keeps it in m_controls, and Fire sends On or Off, then Release, to each stored
 * control. The host listens to the shared path number map viewer: when the map for its regularity
 * no longer has a display number for its pair, it rebuilds, and the rebuild clears the selection.
 * Settings come in through SetRegularity, a memento or settings event args, and go out through
 * CreateMemento and the Collate methods.
 */
namespace EventManagement
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.AssignerLib;
    using PRIRORA.Severity;
    using System.Xml.Serialization;
    using ProtoBuf;

    internal class AfvEventDestinationHost : EventDestinationHost
    {
        private const string TypeName = "AfvEventDestinationHost";
        protected AssignerRegularity m_regularity;
        protected int m_regular;
        /// <summary>
        /// When true, Fire sends the opposite of the event's boolean status.
        /// </summary>
        private bool m_inverted;
        /// <summary>
        /// Holds the controls created by the last Build, keyed by function id; Destroy releases and
        /// clears them.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public AfvEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace)
        {
            // The viewer's event keeps a reference to this host until PrepareForDeletion removes
            // the handler, so that call is what stops map changes from reaching a deleted host.
            PathNumberMapViewer.PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        protected override string DebugTracableTypeName => AfvEventDestinationHost.TypeName;

        public AssignerRegularity Regularity => m_regularity;

        public int Regular => m_regular;

        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumberMapViewer.PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
        }

        private bool HasDisplayNumber()
        {
            // A display number of -1 means the viewer has no entry for the current regularity and
            // number.
            return PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(m_regularity, m_regular) != -1;
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs args)
        {
            // Only changes to this host's regularity matter, and only once its pair has lost its
            // display number; Build then resets the selection, and the event manager is asked to
            // refresh the selected module.
            if (args.Regularity == this.m_regularity && !HasDisplayNumber())
            {
                Build();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        public override void Build()
        {
            // Releasing the old controls first means m_controls holds only what this build
            // creates.
            Destroy();
            base.Build();
            if (!HasDisplayNumber())
            {
                m_regularity = default(AssignerRegularity);
                m_regular = 0;
            }
            // Assignment needs a set regularity and a number of at least its Min(); for example,
            // number 3 gives a function id built from "AFVFire", the regularity and 3, and a
            // control named AfvEventDestinationHost3.
            if (m_regularity != default(AssignerRegularity) && m_regular >= m_regularity.Min())
            {
                int regular = m_regular;
                foreach (int i in new int[] { regular })
                {
                    NetworkFunctionId functionId = new NetworkFunctionId("AFVFire", m_regularity, i, 0, AssignerFunctionLocation.AfvFire);
                    EventAssignerControl control = new EventAssignerControl(new ControlId(AfvEventDestinationHost.TypeName + i, AssignerRegularity.EventSrcEvnt, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.AfvFire);
                    m_controls.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (EventAssignerControl control in m_controls.Values)
            {
                control.PrepareForDestroy();
            }
            m_controls.Clear();
            base.Destroy();
        }

        public void SetRegularity(AssignerRegularity regularity, int regular)
        {
            // Rebuilding only on a change keeps the existing controls when the same pair is set
            // again.
            if (this.m_regularity != regularity || m_regular != regular)
            {
                m_regular = regular;
                this.m_regularity = regularity;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            if (memento is AfvEventDestinationHostMemento cb)
            {
                // Inversion is read at each Fire, so it takes effect even when SetRegularity finds
                // the pair unchanged and skips the rebuild.
                m_inverted = cb.Inverted;
                SetRegularity(cb.Regularity, cb.Regular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            if (args is AfvEventDestinationSettingsValueEventArgs e)
            {
                m_inverted = e.Inverted;
                SetRegularity(e.Regularity, e.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new AfvEventDestinationHost.AfvEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity, m_regular, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps the enabled state, status and inversion but starts with no
            // regularity and number, so it assigns no function until one is chosen.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, default(AssignerRegularity), 0, m_inverted);
        }

        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs e)
            {
                bool on = e.BoolValue;
                // Example: status true with inversion sends Off then Release; a status that is not
                // boolean sends nothing at all.
                if (m_inverted)
                {
                    on = !on;
                }
                foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in m_controls)
                {
                    pair.Value.Send(on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    pair.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }
        /// <summary>
        /// Serialized settings of the host; the ProtoMember numbers identify each field in stored
        /// data, so existing data only loads while they stay as they are.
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

            /// <summary>
            /// The serializer uses this constructor to create the object before it fills the
            /// fields.
            /// </summary>
            public AfvEventDestinationHostMemento()
            {
            }

            public AfvEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool inverted) : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_inverted = inverted;
            }

            public AssignerRegularity Regularity => m_regularity;

            public int Regular => m_regular;

            public bool Inverted => m_inverted;
        }
    }
}
