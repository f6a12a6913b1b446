/*
 * Common base for destination hosts. A status change is turned into a call to the subclass's Fire,
 * but only when both the owning Event and this destination are enabled. Enabled state is not
 * stored in the host; each check looks it up through the EventManager singleton using the Event
 * and destination routing ids. InvokeTest skips the status and enable checks and calls Fire with a
 * forced status. Settings args set the destination's enabled flag, and the current bool status is
 * reported to the manager for display.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    /// <summary>
    /// Base class for Event Destinations functionality
    /// </summary>
    public abstract class EventDestinationHost : EventModuleHost
    {
        /// <summary>
        /// Base class for a memento for a Event Destination Host.
        /// <para />
        /// This class adds no additional state to the base memento that it derives from.
        /// </summary>
        [ProtoBuf.ProtoContract]
        [ProtoBuf.ProtoInclude(100, typeof(global::EventManagement.SelectionScopeDriveConverter.DeploymentTreeDriveConverter))]
        [ProtoBuf.ProtoInclude(101, typeof(global::EventManagement.PluginFactoryDriveConverter.GroupStackDriveConverter))]
        [ProtoBuf.ProtoInclude(102, typeof(global::EventManagement.VectorLayoutDriveConverter.SelectionStreamDriveConverter))]
        [ProtoBuf.ProtoInclude(103, typeof(global::EventManagement.MidiOutputEventDestinationHost.MidiOutputEventDestinationHostMemento))]
        [ProtoBuf.ProtoInclude(104, typeof(global::EventManagement.UserKeyTallyEventDestinationHost.UserKeyTallyEventDestinationHostMemento))]
        [ProtoBuf.ProtoInclude(105, typeof(global::EventManagement.OutlineInfoDriveConverter.ProcessScopeDriveConverter))]
        [ProtoBuf.ProtoInclude(106, typeof(global::EventManagement.TreeNodeEditorDriveConverter.CommandSettingsDriveConverter))]
        public abstract class EventDestinationHostMemento : EventModuleHostMemento
        {
            /// <summary>
            /// Each memento subtype above is identified in serialized data by its ProtoInclude tag,
            /// from 100 to 106. Changing or reusing a tag alters how stored mementos are read.
            /// </summary>
            protected EventDestinationHostMemento() { }

            protected EventDestinationHostMemento(int eventRoutingId, int moduleRoutingId)
                : base(eventRoutingId, moduleRoutingId)
            {
            }
        };

        /// <summary>
        /// Fires the host
        /// </summary>
        /// <param name="forceStatus"></param>
        protected abstract void Fire(EventArgs forceStatus = null);

        protected EventDestinationHost(int eventRoutingId, int destinationRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, destinationRoutingId, traceSource)
        {
        }

        protected override bool IsEnabled
        {
            get
            {
                // This returns false if the manager, the Event or the destination cannot be found.
                // It checks only the destination's own flag, while IsAllowedToFire also requires
                // the Event to be enabled.
                return Singleton<EventManager>.Instance?.FindEventByRoutingId(m_eventRoutingId)?.FindEventDestinationByRoutingId(m_parentRoutingId)?.IsEnabled ?? false;
            }
        }

        /// <summary>
        /// Checks whether this Host's Event is enabled.
        /// </summary>
        /// <returns>True if the Event and Destination are both enabled</returns>
        protected virtual bool IsAllowedToFire()
        {
            Event _Event = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
            EventDestination eventDestination = _Event?.FindEventDestinationByRoutingId(m_parentRoutingId);
            // For example, an enabled Event with a disabled destination gives false, so
            // OnStatusChanged traces and skips Fire.
            return _Event != null
                && _Event.IsEnabled
                && eventDestination != null
                && eventDestination.IsEnabled;
        }

        public override void InvokeTest(bool on)
        {
            // This calls Fire directly, so a test fires even when disabled and leaves
            // CurrentStatus unchanged.
            Fire(BoolValueEventArgs.GetBoolValueEventArgs(on));
        }

        /// <summary>
        /// The method is sealed so subclasses keep this order: StatusChanged subscribers are
        /// notified through the base first, then the enable check runs, then Fire is called without
        /// a forced status so it reads CurrentStatus.
        /// </summary>
        protected sealed override void OnStatusChanged(EventArgs status)
        {
            base.OnStatusChanged(status);

            if (!IsAllowedToFire())
            {
                TraceEvent(TraceEventType.Information, 0, "Not allowed to fire.");
                return;
            }

            TraceEvent(TraceEventType.Verbose, 0, "Firing");
            Fire();
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Args that are not destination settings are ignored. The enabled flag is written to
            // the EventDestination object, which IsEnabled and IsAllowedToFire read back later.
            EventDestinationSettingsValueEventArgs eventDestSettings = args as EventDestinationSettingsValueEventArgs;
            if (eventDestSettings != null)
            {
                var item = Singleton<EventManager>.Instance?.FindEventByRoutingId(m_eventRoutingId)?.FindEventDestinationByRoutingId(m_parentRoutingId);
                if (item != null)
                    item.IsEnabled = eventDestSettings.IsEnabled;
            }
        }

        protected override void RequestStateDisplay()
        {
            // Only the bool form of the status is reported, so any non-bool status is displayed as
            // false.
            Singleton<EventManager>.Instance.RequestEventDestinationStatusDisplayUpdate(m_eventRoutingId, m_parentRoutingId, CurrentStatusBool);
        }
    }
}
