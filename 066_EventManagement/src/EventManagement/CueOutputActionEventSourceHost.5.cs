/*
 * Hooks an output action, looked up by list and action index through the event manager's IO action
 * provider, so that each time the action's DoFire delegate runs, this host also reports a pulse
 * status. Build swaps the action's DoFire for OnDoFire and keeps the old delegate, and Destroy
 * puts it back, so the two must stay paired; that is why Build always calls Destroy first. Firing
 * starts a background task that sets CurrentStatus to a pulse, then passes the fired value on to
 * the saved delegate. The indices change only through SetOutputAction, which rebuilds only when
 * they differ, and they are persisted through a protobuf memento or settings event args.
 */
using System;
using System.Threading.Tasks;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class CueOutputActionEventSourceHost : EventSourceHost
    {
        private static readonly SeverityTraceSource m_trace = new SeverityTraceSource("CueOutputActionEventSourceHost");

        /// <summary>
        /// Both indices start at 0, so an unconfigured host looks up action 0 of list 0.
        /// </summary>
        protected int m_actionListIndex;
        protected int m_actionIndex;

        protected OutputAction m_outputAction;
        /// <summary>
        /// Handler that was on the action before this host hooked it; null while nothing is hooked.
        /// </summary>
        private OutputAction.DoFireFn m_previousDoFire;
        /// <summary>
        /// Cached delegate to Fire, shared by OnDoFire and InvokeTest so both take the same path.
        /// </summary>
        readonly Action<int?> m_actionFn;

        public CueOutputActionEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace)
        {
            m_actionListIndex = 0;
            m_actionIndex = 0;
            m_actionFn = new Action<int?>(Fire);
        }

        public int ActionListIndex
        {
            get { return m_actionListIndex; }
        }
        public int ActionIndex
        {
            get { return m_actionIndex; }
        }
        protected OutputAction GetOutputAction()
        {
            // Without a provider no action is found, and Build leaves the host unhooked.
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(m_actionListIndex, m_actionIndex);
            }
            else
            {
                return null;
            }
        }

        public override void Build()
        {
            // Destroy runs first so the earlier handler is restored before the action is looked up
            // and hooked again.
            Destroy();
            base.Build();

            m_outputAction = GetOutputAction();

            if (m_outputAction != null)
            {
                // Destroy has put the previous handler back and cleared it, so a rebuild never
                // stores this host's own OnDoFire as the previous handler, which would make Fire
                // call itself.
                if (m_previousDoFire == null)
                {
                    m_previousDoFire = m_outputAction.DoFire;
                }

                m_outputAction.DoFire = new OutputAction.DoFireFn(OnDoFire);
            }
        }

        public override void Destroy()
        {
            if (m_outputAction != null)
            {
                // Restores exactly what Build saved, which may be null if the action had no
                // handler.
                m_outputAction.DoFire = m_previousDoFire;
                m_outputAction = null;
                m_previousDoFire = null;
            }

            base.Destroy();
        }

        public override void InvokeTest(bool on)
        {
            if (on)
            {
                // A test passes null, so Fire posts the pulse but does not call the chained
                // handler, which needs a value.
                m_actionFn(null);
            }
        }


        private void ThreadCallback()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

                // Each firing sets a fresh pulse args object, on a pool thread rather than the
                // caller's.
                CurrentStatus = new EventStatusPulseValueEventArgs();
            }

            catch (Exception x)
            {
                m_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", x);

                // The exception is rethrown only when the process is set to terminate on unhandled
                // exceptions; otherwise it is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        private void OnDoFire(int value)
        {
            m_actionFn(value);
        }

        private void Fire(int? value)
        {
            // The pulse is queued, not awaited, so the previous handler runs without waiting for
            // it and the two may finish in either order.
            Task.Run(new Action(RunThreadCallback));

            if (m_previousDoFire != null && value.HasValue)
            {
                m_previousDoFire(value.Value);
            }
        }

        public void SetOutputAction(int actionListIndex, int actionIndex)
        {
            // Same indices mean no rebuild, so the hook is not torn down and reapplied for
            // nothing.
            if (m_actionListIndex != actionListIndex || m_actionIndex != actionIndex)
            {
                Destroy();

                m_actionListIndex = actionListIndex;
                m_actionIndex = actionIndex;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            CueOutputActionEventSourceHostMemento mem = memento as CueOutputActionEventSourceHostMemento;
            if (mem != null)
            {
                SetOutputAction(mem.CueListIndex, mem.CueIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            CueEventSourceSettingsValueEventArgs cueEvt = args as CueEventSourceSettingsValueEventArgs;
            if (cueEvt != null)
            {
                SetOutputAction(cueEvt.CueUniqueId, cueEvt.OutputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new CueOutputActionEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_actionListIndex, m_actionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_actionListIndex, m_actionIndex);
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps the routing ids but resets both indices to 0.
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }


        private void RunThreadCallback()
        {
            ThreadCallback();
        }

        [ProtoContract]
        public class CueOutputActionEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// Tags 1 and 2 fix the serialized layout; renumbering them would stop stored mementos
            /// from reading back.
            /// </summary>
            [ProtoMember(1)] readonly int cueListIndex;
            [ProtoMember(2)] readonly int cueIndex;
            /// <summary>
            /// Parameterless constructor used when the memento is deserialized.
            /// </summary>
            public CueOutputActionEventSourceHostMemento() { }
            public CueOutputActionEventSourceHostMemento(int eventRoutingId, int parentRoutingId, int cueListIndex, int cueIndex) : base(eventRoutingId, parentRoutingId) { this.cueListIndex = cueListIndex; this.cueIndex = cueIndex; }
            public int CueListIndex { get { return cueListIndex; } }
            public int CueIndex { get { return cueIndex; } }
        }
    }
}
