/*
 * Makes an event status out of the on/off display of one assigned network function, or of that
 * function on every regular of its regularity. Build creates an event control for each target
 * function and assigns it, and OnDisplayChanged keeps the ids of the controls now showing on,
 * setting CurrentStatus to True while any remain. InvokeTest drives the same handler with this
 * host as sender, which sets the status directly. Settings arrive through a memento or settings
 * event args and always lead to a full rebuild, and BuilderQueue stores the function id as
 * separate protobuf fields.
 */
using System.Collections.Generic;
using System.Linq;
using Event = PRIRORA.EventManagement.Event;
using EventHandler = System.EventHandler;
using EventModuleHost = PRIRORA.EventManagement.EventModuleHost;
using EventModuleHostMemento = PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento;
using EventModuleSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs;
using EventSourceHost = PRIRORA.EventManagement.EventSourceHost;
using EventSourceHostMemento = PRIRORA.EventManagement.EventSourceHost.EventSourceHostMemento;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;
using AssignerRegularityHelper = PRIRORA.NetworkTypes.AssignerRegularityHelper;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
using NetworkFunctionId = PRIRORA.NetworkTypes.NetworkFunctionId;
using AssignerFunctionLocation = PRIRORA.NetworkTypes.AssignerFunctionLocation;
using MixerId = PRIRORA.NetworkTypes.ControlId;
using EventAssignerControl = PRIRORA.AssignerLib.EventAssignerControl;
using Assigner = PRIRORA.AssignerLib.Assigner;
using AssignerControl = PRIRORA.AssignerLib.AssignerControl;
using AssignableControl = PRIRORA.AssignerLib.AssignableControl;
using FunctionEventSourceSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.FunctionEventSourceSettingsValueEventArgs;
using SwitchValueEventArgs = PRIRORA.NetworkTypes.SwitchValueEventArgs;
using LedValueEventArgs = PRIRORA.NetworkTypes.LedValueEventArgs;
using SwitchEventType = PRIRORA.NetworkTypes.SwitchEventType;
using LedStatus = PRIRORA.NetworkTypes.LedStatus;
using ProtoContract = ProtoBuf.ProtoContractAttribute;
using ProtoMember = ProtoBuf.ProtoMemberAttribute;
using NetworkMonitoringStatusActiveValueEventArgs = PRIRORA.EventManagement.NetworkMonitoringStatusActiveValueEventArgs;
using ControlId = PRIRORA.NetworkTypes.ControlId;

namespace EventManagement
{
    class ImageEventArgs : EventSourceHost
    {
        /// <summary>
        /// Followed by the regular number to name each control, so controls for different regulars
        /// get different ids.
        /// </summary>
        private const string controlIdPrefix = @"FunctionEventSourceHost";

        protected NetworkFunctionId m_functionId;
        protected string m_displayName;
        protected bool m_ignoreRegular;

        protected List<EventAssignerControl> m_controls = new List<EventAssignerControl>();
        /// <summary>
        /// Ids of controls whose last display was on; CurrentStatus is True while this list is
        /// non-empty.
        /// </summary>
        protected List<MixerId> m_activeControlIds = new List<MixerId>();

        public ImageEventArgs(int eventRoutingId, int parentRoutingId) : base(eventRoutingId, parentRoutingId)
        {
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            // Nothing is assigned without a function id that has a non-zero regularity and
            // location; the host then stays without controls.
            if (m_functionId != null && m_functionId.Regularity != 0 && m_functionId.Location != 0)
            {
                var regular = m_functionId.Regular;
                IEnumerable<int> regulars;
                // With ignore-regular off, only the configured regular is watched; with it on,
                // each regular reported for the regularity gets its own control.
                if (!m_ignoreRegular)
                {
                    var single = new[] { regular };
                    regulars = single;
                }
                else
                {
                    regulars = AssignerRegularityHelper.AllRegulars(m_functionId.Regularity);
                }

                foreach (var current in regulars)
                {
                    // When fanning out, the function id is copied with only the regular replaced;
                    // otherwise the configured id is reused for its single control.
                    var functionId = m_ignoreRegular ? new NetworkFunctionId(m_functionId.Name, m_functionId.Regularity, current, m_functionId.Index, m_functionId.Location) : m_functionId;
                    // Example: regular 3 gives the control name "FunctionEventSourceHost3".
                    var controlId = new MixerId(controlIdPrefix + current, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId);
                    var control = new EventAssignerControl(controlId);
                    control.DisplayChanged += OnDisplayChanged;
                    Assigner.TheAssigner.AssignById(control, functionId, m_functionId.Location);
                    m_controls.Add(control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var control in m_controls)
            {
                // The ids of destroyed controls leave the active list, so a rebuilt control under
                // the same id starts off rather than inheriting an old on state.
                m_activeControlIds.Remove(control.Id);
                control.DisplayChanged -= OnDisplayChanged;
                ((AssignerControl)control).PrepareForDestroy();
            }
            m_controls.Clear();
            base.Destroy();
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Switch Pressed or Latched, or LED On, counts as on; any other value or argument type
            // counts as off.
            var assignableControl = sender as AssignableControl;
            var switchArgs = e as SwitchValueEventArgs;
            var ledArgs = e as LedValueEventArgs;
            bool on = false;
            if (switchArgs != null)
            {
                if (switchArgs.SwitchValue == SwitchEventType.Pressed || switchArgs.SwitchValue == SwitchEventType.Latched)
                {
                    on = true;
                }
            }
            else if (ledArgs != null && ledArgs.LedStatus == LedStatus.On)
            {
                on = true;
            }
            if (assignableControl != null)
            {
                // Removing before adding keeps one entry per control, so repeated on reports do
                // not stack up.
                m_activeControlIds.Remove(assignableControl.Id);
                if (on)
                {
                    m_activeControlIds.Add(assignableControl.Id);
                }
                // The status ORs all controls. Example: controls for regulars 1 and 2 are on, then
                // 1 turns off; one id remains, so the status stays True.
                CurrentStatus = m_activeControlIds.Count > 0 ? PRIRORA.NetworkTypes.BoolValueEventArgs.True : PRIRORA.NetworkTypes.BoolValueEventArgs.False;
            }
            else
            {
                // A call from this host, made only by InvokeTest, sets the status from the
                // argument alone and leaves the active list untouched; other senders are ignored.
                var host = sender as ImageEventArgs;
                if (host != null)
                {
                    CurrentStatus = on ? PRIRORA.NetworkTypes.BoolValueEventArgs.True : PRIRORA.NetworkTypes.BoolValueEventArgs.False;
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // Passes the LED On or Off value with this host as sender, taking the direct path in
            // OnDisplayChanged.
            OnDisplayChanged(this, on ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
        } 

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            // Both configure paths replace all three settings and rebuild, even when nothing
            // changed; arguments of other types are ignored.
            var functionMemento = memento as BuilderQueue;
            if (functionMemento != null)
            {
                m_functionId = functionMemento.ClosePartition;
                m_displayName = functionMemento.CleanXmlFile;
                m_ignoreRegular = functionMemento.PrintEditor;
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            var functionEventSourceSettings = args as FunctionEventSourceSettingsValueEventArgs;
            if (functionEventSourceSettings != null)
            {
                m_functionId = functionEventSourceSettings.FunctionId;
                m_displayName = functionEventSourceSettings.DisplayName;
                m_ignoreRegular = functionEventSourceSettings.IgnoreRegular;
                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The memento flattens the function id; a null id is saved as a null name with default
            // values.
            return new BuilderQueue(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName, m_ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            var settings = new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName, m_ignoreRegular);
            return settings;
        }

        [ProtoContract]
        public class BuilderQueue : EventSourceHostMemento
        {
            /// <summary>
            /// Fields 1 to 5 hold the parts of the function id and are joined again by
            /// ClosePartition.
            /// </summary>
            [ProtoMember(1)]
            readonly string m_name;
            [ProtoMember(2)]
            readonly AssignerRegularity m_regularity;
            [ProtoMember(3)]
            readonly int m_regular;
            [ProtoMember(4)]
            readonly int m_index;
            [ProtoMember(5)]
            readonly AssignerFunctionLocation m_location;
            [ProtoMember(6)]
            readonly string m_displayName;
            [ProtoMember(7)]
            readonly bool m_ignoreRegular;

            /// <summary>
            /// Deserialization constructor
            /// </summary>
            public BuilderQueue() { }

            public BuilderQueue(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                // Each part is taken separately so a null function id can still be saved, with
                // defaults in place of its parts.
                m_name = functionId == null ? null : functionId.Name;
                m_regularity = functionId == null ? default(AssignerRegularity) : functionId.Regularity;
                m_regular = functionId == null ? 0 : functionId.Regular;
                m_index = functionId == null ? 0 : functionId.Index;
                m_location = functionId == null ? default(AssignerFunctionLocation) : functionId.Location;
                m_displayName = displayName;
                m_ignoreRegular = ignoreRegular;
            }

            public NetworkFunctionId ClosePartition
            {
                // A null name means no function id was saved, so null is returned; otherwise each
                // call builds a new id from the stored parts. CleanXmlFile and PrintEditor return
                // the display name and the ignore-regular flag.
                get { return m_name == null ? null : new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location); }
            }

            public string CleanXmlFile
            {
                get { return m_displayName; }
            }

            public bool PrintEditor
            {
                get { return m_ignoreRegular; }
            }
        }
    }
}
