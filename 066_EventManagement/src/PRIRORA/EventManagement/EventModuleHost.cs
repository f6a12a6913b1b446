/*
 * Shared base for Event source and destination hosts. It holds the routing ids of the owning Event
 * and of its source or destination module, plus a current status guarded by a reader-writer lock.
 * Assigning a status that differs from the current one calls OnStatusChanged and then
 * RequestStateDisplay, with the whole step bracketed by EventManager's BeginSourceStatusChange and
 * EndSourceStatusChange. Subclasses supply the lifecycle (Build, Update, Destroy), configuration
 * from mementos or settings args, and snapshots. Every trace message is prefixed with the type
 * name and both routing ids.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    /// <summary>
    /// Base class for both <see cref="EventDestinationHost"/>s and <see cref="EventSourceHost"/>s
    /// </summary>
    public abstract class EventModuleHost
    {
        /// <summary>
        /// Base class for a memento for an <see cref="EventModuleHost"/>.
        /// <para />
        /// Stores the routing IDs of the Event and of the module that the host belongs to.
        /// </summary>
        [ProtoBuf.ProtoContract]
        [ProtoBuf.ProtoInclude(100, typeof(EventSourceHost.EventSourceHostMemento))]
        [ProtoBuf.ProtoInclude(101, typeof(EventDestinationHost.EventDestinationHostMemento))]
        public abstract class EventModuleHostMemento : ProjectMemento
        {
            /// <summary>
            /// Tag numbers are scoped to this type, so subtypes can use tags 1 and 2 for their own
            /// fields without clashing.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly int m_eventRoutingId;
            
            [ProtoBuf.ProtoMember(2)]
            private readonly int m_parentRoutingId;
            
            protected EventModuleHostMemento() { }

            protected EventModuleHostMemento(int eventRoutingId, int moduleRoutingId)
            {
                m_eventRoutingId = eventRoutingId;
                m_parentRoutingId = moduleRoutingId;
            }
        }

        private readonly SeverityTraceSource m_traceSource;

        protected readonly int m_eventRoutingId;

        protected readonly int m_parentRoutingId;

        private readonly bool m_isRoutable;

        private readonly bool m_isEnabled;

        /// <summary>
        /// The status starts as EventArgs.Empty rather than null, so the first real status assigned
        /// counts as a change.
        /// </summary>
        private EventArgs m_currentStatus = EventArgs.Empty;

        private PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType m_creationType;

        /// <summary>
        /// SupportsRecursion lets a thread that already holds this lock acquire it again.
        /// </summary>
        private readonly ReaderWriterLockSlim m_statusLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        protected EventModuleHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
        {
            // TraceEvent dereferences the trace source without a check, so a non-null trace source
            // is required from construction.
            PriroraAssert.Assert(traceSource != null);
            m_eventRoutingId = eventRoutingId;
            m_parentRoutingId = parentRoutingId;
            m_traceSource = traceSource;
        }

        public virtual bool IsRoutable
        {
            get
            {
                // The base reports false, because m_isRoutable keeps its default value. The MIDI
                // destination host overrides this property.
                return m_isRoutable;
            }
        }

        protected virtual bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
        }

        public EventArgs CurrentStatus
        {
            get
            {
                using (m_statusLock.Read("CurrentStatus"))
                {
                    return m_currentStatus;
                }
            }
            private set
            {
                // Equality decides here: assigning a value equal to the current one returns
                // without a trace, notification, display request or Begin/End pair.
                if (m_currentStatus != null && !m_currentStatus.Equals(value))
                {
                    Singleton<EventManager>.Instance.BeginSourceStatusChange();
                    using (m_statusLock.Write("CurrentStatus"))
                    {
                        m_currentStatus = value;
                        // The trace reads the field directly rather than the getter, while the
                        // write lock is still held.
                        TraceEvent(TraceEventType.Information, 0, "Updating CurrentStatus to {0}", m_currentStatus?.ToString());
                    }
                    // Order matters: handlers see the new value first, then the display is
                    // refreshed, then EndSourceStatusChange balances the earlier BeginSourceStatusChange.
                    OnStatusChanged(value);
                    RequestStateDisplay();
                    Singleton<EventManager>.Instance.EndSourceStatusChange();
                }
            }
        }

        public bool CurrentStatusBool
        {
            get
            {
                // A status that is not bool, or is empty, reads as false.
                return (CurrentStatus as BoolValueEventArgs)?.BoolValue ?? false;
            }
        }

        public event EventHandler StatusChanged;

        protected virtual void OnStatusChanged(EventArgs status)
        {
            // Handlers run on the thread that raised the change. Source hosts override the caller
            // of this method so that it runs on their worker thread instead.
            StatusChanged?.Invoke(this, status);
        }

        public PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType CreationType
        {
            get
            {
                return m_creationType;
            }
            set
            {
                m_creationType = value;
            }
        }

        protected abstract string DebugTracableTypeName { get; }

        protected void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            // Checking the switch first avoids building the prefixed string when the level is
            // filtered out.
            if (m_traceSource.Switch.ShouldTrace(eventType))
            {
                var sb = new StringBuilder();
                // For example, Event 12 and module 3 give the prefix
                // "MidiOutputEventDestinationHost (12.3): " ahead of the format. The args are
                // still applied to the combined string.
                sb.Append($"{DebugTracableTypeName} ({m_eventRoutingId}.{m_parentRoutingId}): ");
                sb.Append(format);
                m_traceSource.TraceEvent(eventType, id, sb.ToString(), args);
            }
        }

        public virtual void PrepareForDeletion()
        {
            // By default, deletion only tears down what Build set up.
            Destroy();
        }

        public virtual IRoutable GetRoutable()
        {
            return null;
        }

        public virtual void Build()
        {
            TraceEvent(TraceEventType.Verbose, 0, "Building Host");
        }

        protected virtual void Update()
        {
            TraceEvent(TraceEventType.Verbose, 0, "Updating Host");
        }

        public void UpdateIfAllowed()
        {
            // When updates are not allowed, the call is dropped rather than queued.
            if (Singleton<EventManager>.Instance.AllowEventModuleUpdates)
            {
                Update();
            }
        }

        public virtual void Destroy()
        {
            TraceEvent(TraceEventType.Verbose, 0, "Destroying Host");
        }

        public virtual void InvokeTest(bool on)
        {
            // The base test goes through the status setter, so it gets full change handling.
            // Destination hosts override this to call Fire directly instead.
            CurrentStatus = BoolValueEventArgs.GetBoolValueEventArgs(on);
        }

        /// <summary>
        /// Collate EventArgs that are used for duplicating an Event Host.
        /// </summary>
        /// <returns></returns>
        public virtual EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // By default, duplication uses the same args as CollateEventArgs.
            return CollateEventArgs();
        }
        
        /// <summary>
        /// This no-op hook receives the version numbers of older data so subclasses can migrate it.
        /// </summary>
        public virtual void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {

        }

        /// <summary>
        /// Configure a host from <see cref="EventModuleHostMemento"/>
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner">Host's owner</param>
        public abstract void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport);

        /// <summary>
        /// Configure a host from <see cref="EventModuleSettingsValueEventArgs"/>
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner">Host's owner</param>
        public abstract void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner);

        public abstract EventModuleHostMemento CreateMemento();

        public abstract EventModuleSettingsValueEventArgs CollateEventArgs();

        public virtual void SetCurrentStatus(EventArgs currentStatus)
        {
            // This is the public route to the private setter, with the same change-only behaviour.
            CurrentStatus = currentStatus;
        }

        /// <summary>
        /// This is called after each effective status change, once OnStatusChanged has returned.
        /// </summary>
        protected abstract void RequestStateDisplay();
    }
}
