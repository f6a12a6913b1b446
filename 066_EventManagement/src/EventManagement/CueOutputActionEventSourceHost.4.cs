/*
 * Hooks an output action, chosen by cue id and output action index, so that each time it fires
 * this host pulses its status and then passes the fire on. Build looks the action up through the
 * event manager's IOActionProvider, saves the action's DoFire delegate and puts
 * OutputAction_DoFire in its place. Destroy puts the saved delegate back. Each fire, and each test
 * with on set, goes through DoThreadControlWork. That method queues a background task that sets a
 * pulse status, then forwards the mask to the saved delegate. Settings come in from a memento or
 * network settings args, and UpdateOutputAction rebuilds only when the cue id or index changes.
 */
using System;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.IOActionManagement;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class CueOutputActionEventSourceHost : PRIRORA.EventManagement.EventSourceHost
    {
        /// <summary>
        /// Used only by the background task to trace exceptions it catches.
        /// </summary>
        private static readonly SeverityTraceSource tsSev =
            new SeverityTraceSource("CueOutputActionEventSourceHost");

        protected int cueUniqueId;
        protected int outputActionIndex;
        protected OutputAction outputActionToExecute;
        /// <summary>
        /// The hooked action's own DoFire, kept so fires can be forwarded to it and so Destroy can
        /// restore it; null while nothing is hooked.
        /// </summary>
        private OutputAction.DoFireFn storedOutputActionDoFireFn;
        /// <summary>
        /// Both the test path and the fire path call through this single delegate, so they run the
        /// same work.
        /// </summary>
        private readonly Action<int?> doThreadControlWorkAction;

        public int CueUniqueId {
            get { return cueUniqueId; }
        }

        public int OutputActionIndex {
            get { return outputActionIndex; }
        }

        public CueOutputActionEventSourceHost(int eventRoutingGroupId, int eventRoutingId, SeverityTraceSource nextHandler)
            : base(eventRoutingGroupId, eventRoutingId, nextHandler)
        {
            // Zero ids until configured; Build with 0 and 0 still asks the provider for an action.
            cueUniqueId = 0;
            outputActionIndex = 0;

            doThreadControlWorkAction = DoThreadControlWork;
        }

        /// <summary>
        /// Returns null when no IOActionProvider is set, and Build then hooks nothing.
        /// </summary>
        protected OutputAction FindOutputAction()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null) {
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(cueUniqueId, outputActionIndex);
            }
            return null;
        }

        public override void Build()
        {
            // Releasing the old hook first means a rebuild never leaves a previously hooked action
            // pointing at this host.
            Destroy();
            base.Build();

            outputActionToExecute = FindOutputAction();
            if (outputActionToExecute != null) {
                // Destroy has put the saved delegate back and cleared it, so a second Build cannot
                // capture this host's own handler and make it call itself forever.
                if (storedOutputActionDoFireFn == null) {
                    storedOutputActionDoFireFn = outputActionToExecute.DoFire;
                }
                // From here on, firing the action runs this host's handler instead of the original
                // one.
                outputActionToExecute.DoFire = OutputAction_DoFire;
            }
        }

        public override void Destroy()
        {
            // Without a hooked action there is nothing to restore, so a Destroy without a prior
            // successful Build only reaches the base.
            if (outputActionToExecute != null) {
                outputActionToExecute.DoFire = storedOutputActionDoFireFn;
                storedOutputActionDoFireFn = null;
                outputActionToExecute = null;
            }
            base.Destroy();
        }

        /// <summary>
        /// Only on=true does anything. The null mask pulses the status without calling the hooked
        /// action's own handler.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if (on) {
                doThreadControlWorkAction(null);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. An exception is traced and rethrown only when the process
        /// is set to terminate on unhandled exceptions. The debug name is cleared on every path.
        /// </summary>
        private void ExecuteOutputActionAsync()
        {
            try {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

                CurrentStatus = new EventStatusPulseValueEventArgs();
            }
            catch (Exception e) {
                tsSev.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }
            finally {
                ThreadManager.ClearDebugName();
            }
        }

        private void OutputAction_DoFire(int mask)
        {
            doThreadControlWorkAction(mask);
        }

        private void DoThreadControlWork(int? mask)
        {
            // The task is queued and not awaited, so the status pulse and the forwarded fire below
            // have no fixed order.
            System.Threading.Tasks.Task.Run(() => ExecuteOutputActionAsync());

            // A null mask comes only from InvokeTest and skips forwarding.
            if (storedOutputActionDoFireFn != null && mask != null) {
                storedOutputActionDoFireFn((int)mask);
            }
        }

        /// <summary>
        /// An unchanged pair keeps the existing hook; for example (5,2) followed by (5,2) does
        /// nothing, while (5,3) unhooks, stores the new pair and hooks again.
        /// </summary>
        public void UpdateOutputAction(int newCueUniqueId, int newOutputActionIndex)
        {
            if (cueUniqueId != newCueUniqueId || outputActionIndex != newOutputActionIndex) {
                Destroy();
                cueUniqueId = newCueUniqueId;
                outputActionIndex = newOutputActionIndex;
                Build();
            }
        }

        /// <summary>
        /// Mementos of any other type are ignored and leave the current hook alone.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var moduleSourceHostMemento = memento as CueOutputActionEvSrcHostMemento;
            if (moduleSourceHostMemento != null) {
                UpdateOutputAction(moduleSourceHostMemento.CueUniqueId, moduleSourceHostMemento.OutputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args,
                                                    Event owner)
        {
            var cueOutActionSrcHostArgs = args as PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs;
            if (cueOutActionSrcHostArgs != null) {
                UpdateOutputAction(cueOutActionSrcHostArgs.CueUniqueId, cueOutActionSrcHostArgs.OutputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new CueOutputActionEvSrcHostMemento(m_eventRoutingId, m_parentRoutingId, cueUniqueId, outputActionIndex);
        }

        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, cueUniqueId, outputActionIndex);
        }

        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate gets cue 0 and index 0, so the copy does not start out hooked to the
            // same output action.
            return new PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }

        /// <summary>
        /// ProtoBuf member numbers are the field tags in stored data, so renumbering them breaks
        /// reading existing mementos; the empty constructor is for deserialization.
        /// </summary>
        [ProtoContract]
        public class CueOutputActionEvSrcHostMemento : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly int cueUniqueId;
            [ProtoMember(2)]
            private readonly int outputActionIndex;

            public CueOutputActionEvSrcHostMemento()
            {
            }

            public CueOutputActionEvSrcHostMemento(int eventRoutingGroupId, int eventRoutingId, int cueUniqueId, int outputActionIndex)
                : base(eventRoutingGroupId, eventRoutingId)
            {
                this.cueUniqueId = cueUniqueId;
                this.outputActionIndex = outputActionIndex;
            }

            public int CueUniqueId { get { return cueUniqueId; } }

            public int OutputActionIndex { get { return outputActionIndex; } }
        }
    }
}
