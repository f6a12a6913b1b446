/*
 * Links an event to one output action of a cue by swapping that action's DoFire delegate for a
 * wrapper, so each real fire also pulses this event's status. The cue id and action index come
 * from a memento or settings args, and any change to them triggers Destroy then Build. Build looks
 * the action up through the event manager's IO action provider. It saves the original delegate and
 * installs the wrapper, and Destroy puts the saved delegate back. The wrapper starts the status
 * pulse on the thread pool and then calls the saved delegate, so the output action still runs.
 */
using System;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class CueOutputActionEventSourceHost : EventSourceHost
    {
        /// <summary>
        /// Both keys default to 0 and are changed only through UpdateCueOutputAction, which keeps
        /// the hooked action in step with them.
        /// </summary>
        protected int _CueUid;
        protected int _OutputActionIndex;
        protected OutputAction _OutputAction;
        /// <summary>
        /// The DoFire delegate that was in place before the wrapper was installed; it is non-null
        /// only while this host is hooked into an action.
        /// </summary>
        private OutputAction.DoFireFn _OutputDoFire;
        /// <summary>
        /// Holds one delegate bound to UpdateCurrentStatus, which InvokeTest and the DoFire wrapper
        /// both call.
        /// </summary>
        private readonly Action<int?> m_updateCurrentStatus;

        public CueOutputActionEventSourceHost(int eventId, int parentId, SeverityTraceSource tracer)
            : base(eventId, parentId, tracer)
        {
            _CueUid = 0;
            _OutputActionIndex = 0;
            m_updateCurrentStatus = this.UpdateCurrentStatus;
        }

        private static readonly SeverityTraceSource _tracer = new SeverityTraceSource("CueOutputActionEventSourceHost");

        protected override string DebugTracableTypeName => "CueOutputActionEventSourceHost";

        public int CueUid => _CueUid;

        public int OutputActionIndex => _OutputActionIndex;

        /// <summary>
        /// Returns null when the event manager has no IO action provider, and Build then installs
        /// no hook.
        /// </summary>
        protected OutputAction FindOutputAction()
        {
			if (Singleton<EventManager>.Instance.IOActionProvider != null)
				return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(_CueUid, _OutputActionIndex);
			else
				return null;
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            _OutputAction = FindOutputAction();
            if (_OutputAction != null)
            {
                // Destroy has put the original delegate back and cleared it, so a repeated Build
                // never stores our own wrapper as the "original" and loops.
                if (_OutputDoFire == null)
                    _OutputDoFire = _OutputAction.DoFire;
                _OutputAction.DoFire = new OutputAction.DoFireFn(_OutputActionDoFire);
            }
        }

        public override void Destroy()
        {
            if (_OutputAction != null)
            {
                _OutputAction.DoFire = _OutputDoFire;
                _OutputAction = null;
                _OutputDoFire = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// A test only pulses the status. It passes a null handle, so UpdateCurrentStatus does not
        /// call the original DoFire and no real output fires; a test with on false does nothing.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if (on)
                m_updateCurrentStatus(null);
        }

        /// <summary>
        /// Runs on a thread-pool thread. An exception is traced and is rethrown only when the
        /// process is set to terminate on unhandled exceptions, and the thread's debug name is
        /// cleared in both cases.
        /// </summary>
        private void _doUpdateCurrentStatus()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");
                SetCurrentStatus(new EventStatusPulseValueEventArgs());
            }
            catch (Exception exc)
            {
                _tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ThreadCallback: Exception: {0}", exc);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void _OutputActionDoFire(int cHandle)
        {
            m_updateCurrentStatus(cHandle);
        }

        /// <summary>
        /// The pulse is started before the original delegate is called, and runs apart from it. The
        /// original runs only when a handle is given and a delegate was saved.
        /// </summary>
        private void UpdateCurrentStatus(int? cHandle)
        {
            System.Threading.Tasks.Task.Run(_doUpdateCurrentStatus);

            if (_OutputDoFire != null && cHandle.HasValue)
                _OutputDoFire(cHandle.Value);
        }

        /// <summary>
        /// Rebuilds only when the cue id or the action index differs. For example, calling it again
        /// with the current (5, 2) leaves the existing hook in place, while (5, 3) unhooks action 2
        /// and hooks action 3.
        /// </summary>
        public void UpdateCueOutputAction(int cId, int oaIndex)
        {
            if ((_CueUid != cId) ||
                (_OutputActionIndex != oaIndex))
            {
                Destroy();

                _CueUid = cId;
                _OutputActionIndex = oaIndex;

                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            CueOutputActionEventSourceHostMemento mem = memento as CueOutputActionEventSourceHostMemento;
            if (mem != null)
                UpdateCueOutputAction(mem.CueId, mem.OutputActionIndex);
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            CueEventSourceSettingsValueEventArgs eventArgs = args as CueEventSourceSettingsValueEventArgs;
            if (eventArgs != null)
                UpdateCueOutputAction(eventArgs.CueUniqueId, eventArgs.OutputActionIndex);
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new CueOutputActionEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, _CueUid, _OutputActionIndex, SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, _CueUid, _OutputActionIndex, SourceStatusIsIgnored);
        }

        /// <summary>
        /// Passes 0 for the cue id and the index, so a duplicated event starts out not bound to the
        /// same cue output action.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0, SourceStatusIsIgnored);
        }

        [ProtoContract]
        public class CueOutputActionEventSourceHostMemento : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly int _CueId;
            [ProtoMember(2)]
            private readonly int _OutputActionIndex;

            /// <summary>
            /// Gives the serializer a way to create an empty instance, whose fields stay 0.
            /// </summary>
            public CueOutputActionEventSourceHostMemento()
            {
            }

            public CueOutputActionEventSourceHostMemento(int eventId, int parentId, int cueId, int outputActionIndex, bool ignoreStatus)
                : base(eventId, parentId, ignoreStatus, false, false)
            {
                _CueId = cueId;
                _OutputActionIndex = outputActionIndex;
            }

            public int CueId => _CueId;

            public int OutputActionIndex => _OutputActionIndex;
        }
    }
}
