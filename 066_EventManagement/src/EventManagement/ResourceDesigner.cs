/*
 * Makes an event status pulse each time one output action of a cue fires. Build looks the action
 * up by cue id and output action index, saves its DoFire delegate and replaces it with OnDoFire;
 * Destroy puts the saved delegate back. Each fire starts a background task that sets a pulse
 * status, then forwards the value to the saved delegate so the action still runs. Settings come
 * from a memento or settings event args through UncheckForm, which rebuilds only when the cue id
 * or index changes.
 */
using System;
using Event = PRIRORA.EventManagement.Event;
using EventHandler = System.EventHandler;
using EventModuleHost = PRIRORA.EventManagement.EventModuleHost;
using EventModuleHostMemento = PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento;
using EventModuleSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs;
using EventSourceHost = PRIRORA.EventManagement.EventSourceHost;
using EventSourceHostMemento = PRIRORA.EventManagement.EventSourceHost.EventSourceHostMemento;
using EventStatusPulseValueEventArgs = PRIRORA.EventManagement.EventStatusPulseValueEventArgs;
using EventManager = PRIRORA.EventManagement.EventManager;
using Severity = PRIRORA.Severity;
using OutputAction = PRIRORA.TalbeVik.OutputActionLib.OutputAction;
using CueEventSourceSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs;
using ProtoContract = ProtoBuf.ProtoContractAttribute;
using ProtoMember = ProtoBuf.ProtoMemberAttribute;
using Singleton = PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>;
using Task = System.Threading.Tasks.Task;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;

namespace EventManagement
{
    class ResourceDesigner : EventSourceHost
    {
        protected int m_cueUniqueId;
        protected int m_outputActionIndex;
        protected OutputAction m_outputAction;

        /// <summary>
        /// The action's own DoFire delegate, held while the hook is in place so Fire can forward to
        /// it and Destroy can restore it.
        /// </summary>
        private OutputAction.DoFireFn m_originalDoFire;

        /// <summary>
        /// Holds Fire so OnDoFire and InvokeTest share one path.
        /// </summary>
        private readonly Action<int?> m_fire;

        static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("CueOutputActionEventSourceHost", true);

        public ResourceDesigner(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            m_cueUniqueId = 0;
            m_outputActionIndex = 0;
            m_fire = Fire;
        }

        public int ToggleControl
        {
            get { return m_cueUniqueId; }
        }

        public int InsertSymbol
        {
            get { return m_outputActionIndex; }
        }

        protected OutputAction LoadOutputAction()
        {
            // Null when the manager has no action provider, or when the lookup does not return an
            // OutputAction; Build then installs no hook.
            return Singleton.Instance.IOActionProvider != null ?
                Singleton.Instance.IOActionProvider.FindOutputAction(m_cueUniqueId, m_outputActionIndex) as OutputAction :
                                                                                                        null;
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            m_outputAction = LoadOutputAction();
            if (m_outputAction != null)
            {
                // Destroy has put back and cleared any earlier hook, so this saves the new action's
                // own delegate, never OnDoFire.
                if (m_originalDoFire == null)
                {
                    m_originalDoFire = m_outputAction.DoFire;
                }
                // From here every call the action makes to DoFire reaches OnDoFire instead of the
                // saved delegate.
                m_outputAction.DoFire = OnDoFire;
            }
        }

        public override void Destroy()
        {
            if (m_outputAction != null)
            {
                // Restoring before clearing the fields makes the action fire as before, with no
                // further pulses from this host.
                m_outputAction.DoFire = m_originalDoFire;
                m_outputAction = null;
                m_originalDoFire = null;
            }
            base.Destroy();
        }

        public override void InvokeTest(bool on)
        {
            // A test fire passes no value, so it pulses the status but never runs the action; a
            // false argument does nothing.
            if (on)
            {
                m_fire(null);
            }
        }

        void PulseStatus()
        {
            try
            {
                // Runs on a task thread, so the thread gets a debug name for its duration and the
                // finally block clears it.
                ThreadManager.AddAndSetDebugName(@"CueOutputActionEventSourceHost");
                CurrentStatus = new EventStatusPulseValueEventArgs();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"ThreadCallback: Exception: {0}", e);
                // Errors are traced; they are rethrown, and so reach the task, only when the
                // process is set to end on unhandled exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        void OnDoFire(int value)
        {
            m_fire(value);
        }

        void Fire(int? value)
        {
            // The pulse is started before the action is forwarded, so the two run at the same time
            // and neither waits for the other.
            Task.Factory.StartNew(PulseStatus);

            if (m_originalDoFire != null)
            {
                // Only a real fire carries a value to forward; a null value from InvokeTest skips
                // the action.
                if (value.HasValue)
                {
                    m_originalDoFire(value.Value);
                }
            }
        }

        public void UncheckForm(int cueUniqueId, int outputActionIndex)
        {
            // The same cue id and index keep the current hook; any change restores the old
            // action's delegate and hooks the new one.
            if (m_cueUniqueId != cueUniqueId || m_outputActionIndex != outputActionIndex)
            {
                Destroy();
                m_cueUniqueId = cueUniqueId;
                m_outputActionIndex = outputActionIndex;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var cueMemento = memento as ConnectionHelper;
            if (cueMemento != null)
            {
                // PublishStub is the cue id and UnregisterXmlFile the output action index;
                // mementos of other types are ignored.
                UncheckForm(cueMemento.PublishStub, cueMemento.UnregisterXmlFile);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            var cueArgs = args as CueEventSourceSettingsValueEventArgs;
            if (cueArgs != null)
            {
                UncheckForm(cueArgs.CueUniqueId, cueArgs.OutputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new ConnectionHelper(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_outputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            var settings = new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_outputActionIndex);
            return settings;
        }

        [ProtoContract]
        public class ConnectionHelper : EventSourceHostMemento
        {
            /// <summary>
            /// Protobuf field numbers 1 and 2 identify the cue id and index in saved data, so they
            /// must stay stable.
            /// </summary>
            [ProtoMember(1)]
            readonly int m_cueUniqueId;
            [ProtoMember(2)]
            readonly int m_outputActionIndex;

            /// <summary>
            /// Deserialization constructor
            /// </summary>
            public ConnectionHelper() { }

            public ConnectionHelper(int eventRoutingId, int parentRoutingId, int cueUniqueId, int outputActionIndex)
                : base(eventRoutingId, parentRoutingId)
            {
                m_cueUniqueId = cueUniqueId;
                m_outputActionIndex = outputActionIndex;
            }

            public int PublishStub
            {
                get { return m_cueUniqueId; }
            }

            public int UnregisterXmlFile
            {
                get { return m_outputActionIndex; }
            }
        }
    }
}
