/*
 * Models an event source as an EventModule whose EventSourceType selects the host that drives it.
 * BuildHost maps each type to a host class, wires the host's status and ignored-status events to
 * this source, and unwires the previous host. Status changes set a read-only LED assigner obtained
 * from the EventManager singleton and are re-raised as StatusChanged. A source can be saved to and
 * restored from a protobuf EventSourceMemento, can copy settings from another source of the same
 * type, and reports its state as EventSourceValueEventArgs.
 */
using System;
using System.Diagnostics;
using EventManagement;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    public class EventSource : EventModule<EventSourceType>
    {
        private readonly ReadonlyLedAssignerFunction m_readonlyLedAssigner;

        /// <summary>
        /// The unique id comes from the manager's IncreaseToolbar called with null, whereas the
        /// memento constructor passes the stored id. The LED assigner is fetched only after the
        /// base constructor has already built a host for the default type.
        /// </summary>
        public EventSource(int eventRoutingId, int sourceRoutingId)
            : base(
                Singleton<EventManager>.Instance.IncreaseToolbar(null), eventRoutingId, sourceRoutingId)
        {
            m_readonlyLedAssigner = Singleton<EventManager>.Instance.PublishRegistry(eventRoutingId, sourceRoutingId);
        }

        /// <summary>
        /// Restoring happens in order: the base constructor builds a host for the default type,
        /// assigning memento.Type rebuilds it for the stored type, and only then is the host
        /// configured from the stored host memento. If the stored type maps to no host, the host
        /// memento is ignored.
        /// </summary>
        public EventSource(EventSourceMemento memento, Event owner, bool isFromFileImport = false)
            : base(
                Singleton<EventManager>.Instance.IncreaseToolbar(memento.UniqueId),
                owner.RoutingId,
                memento.RoutingId,
                memento.IsEnabled)
        {
            m_readonlyLedAssigner =
                Singleton<EventManager>.Instance.PublishRegistry(owner.RoutingId, memento.RoutingId);
            this.Type = memento.Type;
            if (Host != null)
            {
                Host.ConfigureFromMemento(memento.HostMemento, owner, isFromFileImport);
            }
        }

        
        #region Statuses

        #region Protected Properties

        /// <summary>
        /// At Warning level, TraceEvent below checks this switch before building the prefixed
        /// message.
        /// </summary>
        private static readonly SeverityTraceSource s_traceSource =
            new SeverityTraceSource("EventManager.EventSource", SourceLevels.Warning);

        protected static SeverityTraceSource TraceSource => s_traceSource;

        #endregion

        #region Events

        #region Public Events

        public event EventHandler StatusChanged;

        #endregion

        #region Protected Methods

        protected virtual void OnStatusChanged(object sender, EventArgs args)
        {
            // LED shows On only when a host exists and reports true; with no host it shows
            // Off.
            m_readonlyLedAssigner.SendLedStatusToDisplays(Host != null && Host.CurrentStatusBool ? LedStatus.On : LedStatus.Off);
            StatusChanged?.Invoke(this, args);
        }

        #endregion

        #endregion

        #endregion
        #region Status Ignore

        #region Events

        public event EventHandler SourceStatusIgnoredChanged;

        private void OnSourceStatusIgnored(object sender, EventArgs args)
        {
            SourceStatusIgnoredChanged?.Invoke(this, args);
        }

        #endregion 

        #endregion
        #region Protected Methods

        protected override void BuildHost()
        {
            // if there is a listener, remove it for the initialised event from the host as we will be recreating it
            if (Host != null)
            {
                // Unsubscribing first stops the replaced host from calling back into this source;
                // the Host setter then calls PrepareForDeletion on it.
                Host.StatusChanged -= OnStatusChanged;
                if (Host is EventSourceHost)
                {
                    (Host as EventSourceHost).SourceStatusIgnoredChanged -= OnSourceStatusIgnored;
                }
            }

            // Each source type maps to one host class. FaderStartOpen and FaderStartClose share a
            // class and differ only in FaderStartAction. Any other type sets Host to null, which
            // tears down the old host without building a new one.
            switch (Type)
            {
                case EventSourceType.GpiInput:
                    Host = new ReferenceDictionaryDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventSourceType.MidiInput:
                    Host = new ResourceInfoDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventSourceType.AutomationOutput:
                    Host = new DiskScopeDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventSourceType.Function:
                    Host = new DriveDictionaryDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventSourceType.UserKey:
                    Host = new ControlEditorDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventSourceType.FaderStartOpen:
                    Host = new FaderStartEventSourceHost(EventRoutingId, RoutingId, TraceSource, FaderStartAction.Open);
                    break;
                case EventSourceType.FaderStartClose:
                    Host = new FaderStartEventSourceHost(EventRoutingId, RoutingId, TraceSource, FaderStartAction.Close);
                    break;
                case EventSourceType.PathControl:
                    Host = new Hosts.SourceHosts.PathControlEventSourceHost(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventSourceType.Fader:
                    Host = new DiskOptionsDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                default:
                    Host = null;
                    break;
            }
            if (Host != null)
            {
                Host.StatusChanged += OnStatusChanged;
                // Only EventSourceHost exposes SourceStatusIgnoredChanged, so that subscription is
                // conditional, while StatusChanged is wired for any host.
                if (Host is EventSourceHost)
                {
                    (Host as EventSourceHost).SourceStatusIgnoredChanged += OnSourceStatusIgnored;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unwires both events before clearing Host, which makes the Host setter call
        /// PrepareForDeletion on the old host, and then forces the LED Off. With no host, nothing
        /// happens and the LED is left as it was.
        /// </summary>
        public override void Destroy()
        {
            if (Host != null)
            {
                Host.StatusChanged -= OnStatusChanged;
                if (Host is EventSourceHost)
                {
                    (Host as EventSourceHost).SourceStatusIgnoredChanged -= OnSourceStatusIgnored;
                }
                Host = null;
                m_readonlyLedAssigner?.SendLedStatusToDisplays(LedStatus.Off);
            }
        }

        /// <summary>
        /// With no host, a test request is ignored.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if (this.Host != null)
            {
                Host.InvokeTest(on);
            }
        }

        public EventSourceMemento CreateMemento()
        {
            // The host memento is taken only from an EventSourceHost; any other host, or none,
            // gives a null host memento.
            return new EventSourceMemento(UniqueId, RoutingId, IsEnabled, Type, Host as EventSourceHost);
        }

        /// <summary>
        /// Settings go only to the current host, so Type must already match the source type the
        /// args describe. With no host the args are ignored.
        /// </summary>
        public void ConfigureFromEventArgs(ConfigureEventSourceValueEventArgs args, Event newSourceOwner)
        {
            if (Host != null)
            {
                Host.ConfigureFromEventArgs(args.Settings, newSourceOwner);
            }
        }

        public void ConfigureFromEventSource(EventSource oldSource, Event newSourceOwner)
        {
            // Copies only between sources of the same type where both have hosts, because the
            // duplication args come from the old host's class. Otherwise this source keeps its
            // current settings.
            if (Host != null && oldSource != null && oldSource.Type == Type && oldSource.Host != null)
            {
                Host.ConfigureFromEventArgs(oldSource.Host.CollateEventArgsForDuplication(), newSourceOwner);
            }
        }

        #endregion

        #region EventSourceValueEventArgs

        public EventSourceValueEventArgs CollateEventSourceValueEventArgs(ModuleCreationType creationType = ModuleCreationType.User)
        {
            EventModuleHost host = Host;
            EventModuleSettingsValueEventArgs settings = null;
            // User is the default and leaves the host's CreationType untouched.
            if (host != null && creationType != ModuleCreationType.User)
            {
                host.CreationType = creationType;
            }
            // With no host, settings is null and the result carries null settings and an ignored
            // flag of false. A host that is not an EventSourceHost also reports not ignored, and
            // settings of another args type become null.
            settings = host?.CollateEventArgs();
            return new EventSourceValueEventArgs(UniqueId, Type, IsEnabled, (host as EventSourceHost)?.SourceStatusIsIgnored ?? false, EventSourceCanBeTally,
                settings as EventSourceSettingsValueEventArgs);
        }

        #endregion

        #region Protected Methods

        protected override void TraceEvent(System.Diagnostics.TraceEventType eventType, int id, string format,
            params object[] args)
        {
            // The switch is checked first, so BuildTraceString runs only for events that will be
            // written.
            if (TraceSource.Switch.ShouldTrace(eventType))
            {
                TraceSource.TraceEvent(eventType, id, BuildTraceString(format), args);
            }
        }

        #endregion

        #region Public Properties

        public bool EventSourceCanBeTally
        {
            get
            {
                switch (Type)
                {
                    // Only GPI input, MIDI input and function sources can act as a tally.
                    case EventSourceType.GpiInput:
                    case EventSourceType.MidiInput:
                    case EventSourceType.Function:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #endregion


        /// <summary>
        /// Protobuf field numbers 1 to 5 identify the stored fields, so changing a number stops
        /// earlier serialised data from mapping onto the same field.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class EventSourceMemento : ProjectMemento
        {
            [ProtoBuf.ProtoMember(1)] 
            readonly int m_uniqueId;

            [ProtoBuf.ProtoMember(2)]
            readonly int m_routingId;

            [ProtoBuf.ProtoMember(3)]
            readonly EventSourceType m_type;

            [ProtoBuf.ProtoMember(4)]
            readonly EventSourceHost.EventSourceHostMemento m_hostMemento;

            /// <summary>
            /// IsRequired makes protobuf write the flag even when it is false. The true initializer
            /// means data lacking the field restores as enabled.
            /// </summary>
            [ProtoBuf.ProtoMember(5, IsRequired = true)] 
            readonly bool m_isEnabled = true;

            // Needed for protobuf
            public EventSourceMemento() { }

            public EventSourceMemento(int uniqueId, int routingId, bool isEnabled, EventSourceType type, EventSourceHost host)
            {
                m_uniqueId = uniqueId;
                m_routingId = routingId;
                m_isEnabled = isEnabled;
                m_type = type;
                // Null when no host is given or when its memento is not an EventSourceHostMemento.
                m_hostMemento = (host?.CreateMemento()) as EventSourceHost.EventSourceHostMemento;
            }

            public int UniqueId => m_uniqueId;
            public int RoutingId => m_routingId;
            public bool IsEnabled => m_isEnabled;
            public EventSourceType Type => m_type;
            public EventSourceHost.EventSourceHostMemento HostMemento => m_hostMemento;
        }
    }
}
