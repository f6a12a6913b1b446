/*
 * An event destination delegates its real work to a host object that BuildHost picks from the
 * destination's Type. Both constructors register a tree node with the EventManager singleton. The
 * memento constructor restores Type and then, if a host exists, configures that host from the
 * saved host state. CreateMemento does the reverse and snapshots the ids, the enabled flag, the
 * type and the host state for protobuf serialization. Status, test, configuration and collation
 * calls are passed on to the host and do nothing when Host is null.
 */
using System;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    public class EventDestination : EventModule<EventDestinationType>
    {
        /// <summary>
        /// Here the tree node is created without an id, whereas the memento constructor passes the
        /// saved UniqueId so a restored destination keeps its identity.
        /// </summary>
        public EventDestination(int eventRoutingId, int destinationRoutingId) : base(Singleton<EventManager>.Instance.AddTreeNode(), eventRoutingId, destinationRoutingId)
        {
        }

        /// <summary>
        /// isFromFileImport is used only when the host is configured from its memento.
        /// </summary>
        public EventDestination(EventDestinationMemento memento, Event owner, bool isFromFileImport = false) :
            base(Singleton<EventManager>.Instance.AddTreeNode(memento.UniqueId), owner.RoutingId, memento.RoutingId,
                memento.IsEnabled)
        {
            Type = memento.Type;
            // Host stays null for types that BuildHost does not list, and the saved host memento
            // is then skipped.
            if (Host != null)
            {
                Host.ConfigureFromMemento(memento.HostMemento, owner, isFromFileImport);
            }
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EventManager.EventDestination", SourceLevels.Warning);

        protected static SeverityTraceSource TraceSource
        {
            get { return traceSource; }
        }

        protected override void BuildHost()
        {
            // Each listed destination type maps to exactly one host class, and each host is built
            // with the same event routing id, destination routing id and trace source. Any other
            // type leaves Host null, which every forwarding method below checks for.
            switch (Type)
            {
                case EventDestinationType.GpiOutput:
                    Host = new global::EventManagement.VectorLayoutDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventDestinationType.MidiOutput:
                    Host = new global::EventManagement.MidiOutputEventDestinationHost(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventDestinationType.AutomationInput:
                    Host = new global::EventManagement.SelectionScopeDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventDestinationType.Function:
                    Host = new global::EventManagement.PluginFactoryDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventDestinationType.AudioFollowVideo:
                    Host = new global::EventManagement.OutlineInfoDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                case EventDestinationType.Fader:
                    Host = new global::EventManagement.TreeNodeEditorDriveConverter(EventRoutingId, RoutingId, TraceSource);
                    break;
                default:
                    Host = null;
                    break;
            }
        }

        public override void Destroy()
        {
            // Destroy only drops the host reference.
            Host = null;
        }

        public void SetStatus(EventArgs args)
        {
            if (Host != null) Host.SetCurrentStatus(args);
        }

        public override void InvokeTest(bool on)
        {
            if (Host != null) Host.InvokeTest(on);
        }

        public EventDestinationMemento CreateMemento()
        {
            // If Host is not an EventDestinationHost, the cast yields null and the memento carries
            // no host state.
            return new EventDestinationMemento(UniqueId, RoutingId, IsEnabled, Type, Host as EventDestinationHost);
        }

        public void ConfigureFromEventArgs(ConfigureEventDestinationValueEventArgs args, Event newDestinationOwner)
        {
            if (Host != null) Host.ConfigureFromEventArgs(args.Settings, newDestinationOwner);
        }

        public void ConfigureFromEventDestination(EventDestination oldDestination, Event newDestinationOwner)
        {
            // Settings are copied only when both destinations have a host and share the same Type.
            // Otherwise the new host keeps its current settings.
            if (Host != null && oldDestination != null && oldDestination.Type == Type && oldDestination.Host != null)
            {
                Host.ConfigureFromEventArgs(oldDestination.Host.CollateEventArgsForDuplication(), newDestinationOwner);
            }
        }

        public EventDestinationValueEventArgs
            CollateEventDestinationValueEventArgs(ModuleCreationType creationType = ModuleCreationType.User)
        {
            var EventDestinationSettings = Host;
            EventModuleSettingsValueEventArgs settingsCollated = null;
            // The default User leaves the Host's current CreationType untouched; any other value
            // is written onto the Host before collating.
            if (EventDestinationSettings != null && creationType != ModuleCreationType.User)
            {
                EventDestinationSettings.CreationType = creationType;
            }

            // With no host, the returned args carry null settings. The as cast also gives null if
            // the host's collated args are not destination settings.
            settingsCollated = EventDestinationSettings != null ? EventDestinationSettings.CollateEventArgs() : null;
            return new EventDestinationValueEventArgs(UniqueId, Type, IsEnabled,
                settingsCollated as EventDestinationSettingsValueEventArgs);
        }

        protected override void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            // The switch is tested first so that BuildTraceString runs only for levels that will
            // be written. With SourceLevels.Warning, only Critical, Error and Warning pass, and
            // Information and Verbose are dropped.
            if (TraceSource.Switch.ShouldTrace(eventType))
            {
                TraceSource.TraceEvent(eventType, id, BuildTraceString(format), args);
            }
        }

        /// <summary>
        /// The protobuf field numbers, not the declaration order, define the serialized layout, so
        /// changing them would break reading saved data.
        /// </summary>
        [ProtoContract]
        public class EventDestinationMemento : ProjectMemento
        {
            [ProtoMember(1)] private readonly int uniqueId;
            [ProtoMember(2)] private readonly int routingId;
            /// <summary>
            /// The field defaults to true, so an omitted value would read back as enabled.
            /// IsRequired makes false always written, which keeps disabled destinations disabled.
            /// </summary>
            [ProtoMember(5, IsRequired = true)] private readonly bool isEnabled = true;
            [ProtoMember(3)] private readonly EventDestinationType type;
            [ProtoMember(4)] private readonly EventDestinationHost.EventDestinationHostMemento hostMemento;


            /// <summary>
            /// This parameterless constructor is used by the serializer and leaves every field at
            /// its initializer value.
            /// </summary>
            public EventDestinationMemento()
            {
            }

            public EventDestinationMemento(int uniqueId, int routingId, bool isEnabled, EventDestinationType type,
                EventDestinationHost host)
            {
                this.uniqueId = uniqueId;
                this.routingId = routingId;
                this.isEnabled = isEnabled;
                this.type = type;
                // A null host gives a memento with no host state.
                hostMemento = host != null ? (EventDestinationHost.EventDestinationHostMemento)host.CreateMemento() : null;
            }

            public int UniqueId
            {
                get { return uniqueId; }
            }

            public int RoutingId
            {
                get { return routingId; }
            }

            public bool IsEnabled
            {
                get { return isEnabled; }
            }

            public EventDestinationType Type
            {
                get { return type; }
            }

            public EventDestinationHost.EventDestinationHostMemento HostMemento
            {
                get { return hostMemento; }
            }
        }

    }
}
