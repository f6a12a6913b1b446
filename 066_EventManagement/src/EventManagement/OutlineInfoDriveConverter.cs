/*
 * Drives one switch function, identified by regularity and index, from the event's boolean status.
 * Update tears down any existing control; then, if the function is still mapped in the path number
 * map and its index is in range, it assigns one control to the AFVFire function and stores it in
 * m_controls. Fire sends On or Off, optionally inverted, followed by Release to each stored
 * control. The path number map is watched so that an unmapped function is dropped, and the
 * settings round-trip through ProcessScopeDriveConverter mementos and settings event args.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class OutlineInfoDriveConverter : EventDestinationHost
    {
        /// <summary>
        /// Reported as the debug type name and used as the prefix of each control's id.
        /// </summary>
        private const string TraceableTypeName = "AfvEventDestinationHost";

        #region Constructors

        public OutlineInfoDriveConverter(int eventId, int parentId, SeverityTraceSource trace)
            : base(eventId, parentId, trace)
        {
            // Subscribed here and removed in PrepareForDeletion, so the viewer holds a reference
            // to this host until it is deleted.
            PathNumMapViewer.TheViewer.MapChanged += OnPathNumberMapChanged;
        }

        #endregion

        #region Properties
        protected override string DebugTracableTypeName { get { return TraceableTypeName; } }

        #endregion
        #region EventModuleHost

        protected AssignerRegularity m_regularity;
        public AssignerRegularity Regularity { get { return m_regularity; } }
        protected int m_index;
        public int Index { get { return m_index; } }
        /// <summary>
        /// When true, Fire sends the opposite of the event status.
        /// </summary>
        private bool m_inverted;
        /// <summary>
        /// Keyed by network function id; Destroy empties it and Update then adds at most one entry.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -= OnPathNumberMapChanged;
        }

        private bool IsFunctionMapped()
        {
            // The viewer returns -1 for a regularity and index that have no display number.
            return !(
                PathNumMapViewer.TheViewer.GetDisplayNumber(m_regularity, m_index) == -1);
        }

        private void OnPathNumberMapChanged(object sender, AssignerRegularityEventArgs args)
        {
            // Acts only when the change concerns this host's regularity and has left its function
            // unmapped; it then requests an update and asks the EventManager to refresh the
            // selected module.
            if (args.Regularity == m_regularity && !IsFunctionMapped())
            {
                UpdateIfAllowed();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        protected override void Update()
        {
            // Destroy runs first so the old controls are released and m_controls is empty;
            // Dictionary.Add below would throw on a key that is already present.
            Destroy();

            base.Update();

            // An unmapped function is cleared rather than just skipped, so later mementos and
            // settings report regularity 0 and index 0.
            if (!IsFunctionMapped())
            {
                // reset count so we dont try to make a function
                m_regularity = 0;
                m_index = 0;
            }

            // Regularity 0 means no function, and the index must also reach the regularity's
            // minimum.
            if ( m_regularity != 0 && m_index >= AssignerRegularityHelper.Min(m_regularity))
            {
                int loopMax = m_index;
                // The loop runs over a single-element array, so exactly one control is created,
                // for m_index.
                foreach (int i in new[] { loopMax })
                {

                    var netFunctionId = new NetworkFunctionId("AFVFire", m_regularity, i, 0, AssignerFunctionLocation.AudioServer);

                    // The control id joins the type name and the index, for example
                    // AfvEventDestinationHost3 for index 3, and is routed by this event's ids.
                    var control = new EventAssignerControl(new ControlId(TraceableTypeName + i, AssignerRegularity.PerEvent, m_eventRoutingId, m_parentRoutingId));

                    Assigner.TheAssigner.AssignById(control, netFunctionId);
                    m_controls.Add(netFunctionId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var value in m_controls.Values)
            {
                value.PrepareForDestroy();
            }

            m_controls.Clear();

            base.Destroy();
        }

        public void SetFunction(AssignerRegularity newRegularity, int index)
        {
            // If nothing changed, the rebuild is skipped.
            if (m_regularity != newRegularity || m_index != index)
            {
                m_index = index;
                m_regularity = newRegularity;
                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            var mem = memento as ProcessScopeDriveConverter;

            if (mem != null)
            {
                m_inverted = mem.Inverted;
                // Inversion always comes from the memento, but for file imports the stored
                // regularity and index are not applied.
                if (!isFromFileImport)
                {
                    SetFunction(mem.Regularity, mem.Index);
                }
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var arg = args as AfvEventDestinationSettingsValueEventArgs;

            if (arg != null)
            {
                m_inverted = arg.Inverted;
                SetFunction(arg.Regularity, arg.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new ProcessScopeDriveConverter(m_eventRoutingId, m_parentRoutingId, m_regularity, m_index, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity, m_index, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate gets regularity 0 and index 0, the values Update treats as no function,
            // and keeps only the inversion.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, (AssignerRegularity)0, 0, m_inverted);
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // A forced status overrides the current one; a status that is not a BoolValueEventArgs
            // sends nothing.
            var args = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;

            if (args != null)
            {
                var switchOn = args.BoolValue;

                if (m_inverted)
                {
                    switchOn = !switchOn;
                }

                foreach (var item in m_controls)
                {
                    // Each control gets On or Off followed by Release. Example: status true with
                    // m_inverted set sends Off, then Release.
                    item.Value.Send(switchOn ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    item.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Protobuf memento for this host. Tags 1 to 3 hold regularity, index and inversion, and
        /// must keep their numbers for stored data to read back; the parameterless constructor
        /// serves deserialisation.
        /// </summary>
        [ProtoContract]
        public class ProcessScopeDriveConverter : EventDestinationHostMemento
        {
            public ProcessScopeDriveConverter()
            {
            }

            public ProcessScopeDriveConverter(int eventId, int parentId, AssignerRegularity regularity, int index, bool inverted) : base(eventId, parentId)
            {
                this.m_regularity = regularity;
                this.m_index = index;
                this.m_inverted = inverted;
            }

            [ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;

            public AssignerRegularity Regularity
            {
                get { return m_regularity; }
            }

            [ProtoMember(2)]
            private readonly int m_index;

            public int Index
            {
                get { return m_index; }
            }

            [ProtoMember(3)]
            private readonly bool m_inverted;

            public bool Inverted
            {
                get { return m_inverted; }
            }
        }
        #endregion
    }
}
