/*
 * Drives one assigner control from a boolean event status, which can be inverted, for a path made
 * of a regularity and a signal count. SetPath, ConfigureFromMemento and ConfigureFromEventArgs
 * store the path and rebuild. Build tears down the old control, resets a path the path-number map
 * rejects to Nothing/0, and otherwise assigns one EventAssignerControl by network function id.
 * Fire then sends On or Off, followed by Release, to every built control. The constructor
 * subscribes to the map viewer's MapChanged event and PrepareForDeletion drops it; while
 * subscribed, the host rebuilds itself when its path stops being valid.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class AfvEventDestinationHost : EventDestinationHost
    {
        #region Private Member Variables

        private const string CELL_NAME_ROOT = "AfvEventDestinationHost";
        /// <summary>
        /// Together with m_numberOfSignals this forms the path; AssignerRegularity.Nothing means no
        /// path, and Build then creates no control.
        /// </summary>
        protected AssignerRegularity m_regularity;
        protected int m_numberOfSignals;
        /// <summary>
        /// Fire reads this when it runs, so changing it needs no rebuild; SetPath does not look at
        /// it.
        /// </summary>
        private bool m_invert;

        /// <summary>
        /// Keyed by the function id each control was assigned to. Build empties it through Destroy
        /// before adding, because Dictionary.Add throws on a key that is already present.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_eventAssignerControls =
            new Dictionary<NetworkFunctionId, EventAssignerControl>();

        #endregion Private Member Variables

        #region Constructors

        public AfvEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource logger)
            :
            base(eventRoutingId, parentRoutingId, logger)
        {
            // The viewer is a shared instance and keeps this handler until PrepareForDeletion
            // removes it, so that method must run before the host is dropped.
            PathNumMapViewer.TheViewer.MapChanged += HandlePathNumberMapChanged;
        }


        #endregion Constructors

        #region Public Properties


        public AssignerRegularity Regularity => m_regularity;


        public int NumberOfSignals => m_numberOfSignals;

        #endregion Public Properties

        #region Public Methods

        #region Configure/Create Memento/Duplicate

        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            // Without this the map viewer would keep calling HandlePathNumberMapChanged, and so
            // Build, on a deleted host.
            PathNumMapViewer.TheViewer.MapChanged -= HandlePathNumberMapChanged;
        }

        private bool IsPathValid()
        {
            // A display number of -1 is treated as an invalid path; any other value, including 0,
            // counts as valid.
            return PathNumMapViewer.TheViewer.GetDisplayNumber(m_regularity, m_numberOfSignals) != -1;
        }

        private void HandlePathNumberMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Only map changes for this host's own regularity matter, and only when they make the
            // current path invalid; a still-valid path keeps its control.
            if (e.Regularity == m_regularity && !IsPathValid())
            {
                // Build resets the path to Nothing/0 here, which leaves the host with no control.
                // The manager is then asked to update the module identified by both routing ids.
                Build();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        /// <summary>
        /// Create the AssignerControls.
        /// </summary>
        public override void Build()
        {
            // Destroy any existing assigner controls.
            Destroy();

            base.Build();

            // If from a previous configuration, the current path is no longer valid, default it.
            if (!IsPathValid())
            {
                // Resetting here means the check below fails and no control is built, and
                // CreateMemento will store Nothing/0 from now on.
                m_regularity = AssignerRegularity.Nothing;
                m_numberOfSignals = 0;
            }

            // Proceed to build assigner controls.
            if (!(m_regularity == AssignerRegularity.Nothing ||
                  m_numberOfSignals < m_regularity.Min()))
            {
                // Reaching here needs a real regularity and at least Min() signals; a count below
                // Min() builds nothing.
                var oneFrom_to = m_numberOfSignals;
                // The array holds a single element, so exactly one control is created, numbered by
                // the current signal count.
                foreach (var i in new[] { oneFrom_to })
                {
                    var assignerFunctionId = new NetworkFunctionId("AFVFire", m_regularity, i, 0);
                    // The cell name is the root plus the signal count, for example
                    // AfvEventDestinationHost4 for 4 signals. The control id always uses DIGITAL,
                    // whatever m_regularity is.
                    var assignerControl = new EventAssignerControl(new ControlId(CELL_NAME_ROOT + i,
                                                                                 AssignerRegularity.DIGITAL,
                                                                                 m_eventRoutingId,
                                                                                 m_parentRoutingId));

                    // If AssignById throws, the control is never added to the map.
                    Assigner.TheAssigner.AssignById(assignerControl, assignerFunctionId);
                    m_eventAssignerControls.Add(assignerFunctionId, assignerControl);
                }
            }
        }

        /// <summary>
        /// Destroy the AssignerControls.
        /// </summary>
        public override void Destroy()
        {
            foreach (var control in m_eventAssignerControls.Values)
            {
                // Each control is told to prepare for destruction before the map is cleared;
                // base.Destroy runs last.
                control.PrepareForDestroy();
            }
            m_eventAssignerControls.Clear();
            base.Destroy();
        }

        public void SetPath(AssignerRegularity regularity, int queueNumber)
        {
            // Rebuilding happens only on a real change, so setting the same path again keeps the
            // existing control.
            if (m_regularity != regularity || m_numberOfSignals != queueNumber)
            {
                m_numberOfSignals = queueNumber;
                m_regularity = regularity;
                Build();
            }
        }


        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var typedMemento = memento as AfvEventDestinationHostMemento;
            if (typedMemento != null)
            {
                // The invert flag is set first and needs no rebuild; a memento of another type is
                // ignored.
                m_invert = typedMemento.Invert;
                SetPath(typedMemento.Regularity, typedMemento.NumberOfSignals);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var eventArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if (eventArgs != null)
            {
                m_invert = eventArgs.Inverted;
                // The args' Regular value is used as the signal count.
                SetPath(eventArgs.Regularity, eventArgs.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new AfvEventDestinationHostMemento(
                m_eventRoutingId, m_parentRoutingId, m_regularity, m_numberOfSignals, m_invert);
        }


        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId, m_regularity, m_numberOfSignals, m_invert);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate starts with no path, Nothing and 0, so it builds no control until it is
            // given one, but it keeps the invert setting.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.Nothing, 0, m_invert);
        }

        #endregion

        #region MementoClasses

        [ProtoContract]
        public class AfvEventDestinationHostMemento : EventDestinationHostMemento
        {
            /// <summary>
            /// Protobuf tags 1 to 3 identify these fields in stored data; renumbering them stops
            /// older serialized mementos from reading back correctly.
            /// </summary>
            [ProtoMember(1)] private readonly AssignerRegularity m_regularity;
            [ProtoMember(2)] private readonly int m_numberOfSignals;
            [ProtoMember(3)] private readonly bool m_invert;

            // required by protobuf
            public AfvEventDestinationHostMemento()
            {
            }

            public AfvEventDestinationHostMemento(int routingId,
                                               int parentRoutingId,
                                               AssignerRegularity regularity,
                                               int resource,
                                               bool invert)
                                            : base(routingId, parentRoutingId)
            {
                m_regularity = regularity;
                // The resource argument is stored as the signal count.
                m_numberOfSignals = resource;
                m_invert = invert;
            }

            public AssignerRegularity Regularity => m_regularity;


            public int NumberOfSignals => m_numberOfSignals;


            public bool Invert => m_invert;
        }

        #endregion
        #endregion

        #region EventHosting

        /// <summary>
        /// Take whatever action is associated with this object.
        /// </summary>
        protected override void Fire()
        {
            // Statuses that are not BoolValueEventArgs are ignored.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool on = (CurrentStatus as BoolValueEventArgs).BoolValue;
                if (m_invert)
                {
                    // For example, a true status with invert set sends Off.
                    on = !on;
                }
                foreach (var assignerControlPair in m_eventAssignerControls)
                {
                    assignerControlPair.Value.Send(on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    // Every On or Off is followed at once by Release, so each firing sends two
                    // values to every control.
                    assignerControlPair.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }
        #endregion
	}
}
