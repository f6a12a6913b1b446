/*
 * A destination host that turns a boolean status into switch presses on a dynamically assigned
 * assigner function. ListActivity stores the regularity and regular pair and rebuilds only when
 * either changes. The pair comes from a memento or from settings args, which also set the inverted
 * flag. Build releases the old controls, then, unless the regularity is None, creates one control
 * for the function built from the pair, assigns it and records it in managerList. Fire reads the
 * current status each time, applies inversion, and sends On or Off and then Release to every
 * recorded control.
 */
namespace EventManagement
{
    using System.Collections.Generic;
    using ProtoBuf;
    using PRIRORA.AssignerLib;
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;

    internal class ComponentInfoActivityService : EventDestinationHost
    {
        /// <summary>
        /// Joined with the regular value to name each control; a regular of 3 gives
        /// "AfvEventDestinationHost3".
        /// </summary>
        private const string Prefix = "AfvEventDestinationHost";

        #region Private Member Variables
        protected AssignerRegularity containerInstance;
        protected int logCount;
        private bool m_inverted;
        /// <summary>
        /// One entry per function assigned by Build; Destroy calls PrepareForDestroy on each
        /// control and then empties the map.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> managerList = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        #endregion

        public ComponentInfoActivityService(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
        }

        public AssignerRegularity AttachQueue
        {
            get { return containerInstance; }
        }

        public int ListDevice
        {
            get { return logCount; }
        }

        public override void Build()
        {
            // Clears the previous controls first, because adding the same function id to
            // managerList again would make Dictionary.Add throw.
            Destroy();

            base.Build();

            if (containerInstance != AssignerRegularity.None)
            {
                // Holds only the current regular value, so the loop assigns exactly one function.
                var values = new[] { logCount };
                foreach (var value in values)
                {
                    var functionId = new NetworkFunctionId("AFVFire", containerInstance, value, 0, AssignerFunctionLocation.Dynamic);
                    var control = new EventAssignerControl(new ControlId(Prefix + value, AssignerRegularity.ForPRIRORAEvent, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.Dynamic);
                    managerList.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var controlStub in managerList.Values)
            {
                controlStub.PrepareForDestroy();
            }

            managerList.Clear();

            base.Destroy();
        }

        /// <summary>
        /// Setting the same pair again does nothing, so repeated configuration does not reassign
        /// the function.
        /// </summary>
        public void ListActivity(AssignerRegularity regularity, int regular)
        {
            if (containerInstance != regularity || logCount != regular)
            {
                logCount = regular;
                containerInstance = regularity;
                Build();
            }
        }

        #region IMemorializable Implementation
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var localStateMemento = memento as TreeNodeConverterActivityService;
            if (localStateMemento != null)
            {
                // Only the flag is stored here; no rebuild is needed because Fire reads it on
                // every send.
                m_inverted = localStateMemento.TestToolbox;
                ListActivity(localStateMemento.PrintView, localStateMemento.DeployBookmark);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var settingsEventArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if (settingsEventArgs != null)
            {
                m_inverted = settingsEventArgs.Inverted;
                ListActivity(settingsEventArgs.Regularity, settingsEventArgs.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new TreeNodeConverterActivityService(m_eventRoutingId, m_parentRoutingId, containerInstance, logCount, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, containerInstance, logCount, m_inverted);
        }

        /// <summary>
        /// The copy gets regularity None and regular 0, so its Build creates no controls until it
        /// is configured again.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // No ControlType.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.None, 0, m_inverted);
        }
        #endregion

        #region PRIRORAEventDestinationHost Protected Methods
        protected override void Fire()
        {
            // A status that is not a BoolValueEventArgs sends nothing at all.
            if (CurrentStatus is BoolValueEventArgs)
            {
                var controlOn = (CurrentStatus as BoolValueEventArgs).BoolValue;
                if (m_inverted)
                {
                    controlOn = !controlOn;
                }

                foreach (var control in managerList)
                {
                    // Each press is followed by Release; a true status with inversion on sends
                    // Off, then Release.
                    control.Value.Send(controlOn ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    control.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }
        #endregion

        /// <summary>
        /// Protobuf-serialized snapshot of the pair and the inverted flag; the member numbers 1 to
        /// 3 fix the wire layout. The empty constructor is used when deserializing.
        /// </summary>
        [ProtoContract]
        public class TreeNodeConverterActivityService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;

            [ProtoMember(2)]
            private readonly int m_regular;

            [ProtoMember(3)]
            private readonly bool m_inverted;

            public TreeNodeConverterActivityService()
            {
            }

            public TreeNodeConverterActivityService(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_inverted = inverted;
            }

            public AssignerRegularity PrintView
            {
                get { return m_regularity; }
            }

            public int DeployBookmark
            {
                get { return m_regular; }
            }

            public bool TestToolbox
            {
                get { return m_inverted; }
            }
        }
    }
}
