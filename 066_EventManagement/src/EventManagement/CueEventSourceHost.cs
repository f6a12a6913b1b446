/*
 * Hooks a cue's output action so that each fire raises a pulse status on a thread-pool task and
 * then passes the value on to the handler the action had before. Build finds the action through
 * the EventManager's IO action provider by cue id and output action index and swaps its DoFire for
 * OnDoFire. Destroy puts the earlier handler back. SetCue rebuilds only when the pair changes, and
 * both configuration paths go through it. InvokeTest fires with no value, so only the pulse runs.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace EventManagement
{
    class CueEventSourceHost : EventSourceHost
    {
        /// <summary>
        /// Together with outputActionIndex this picks the output action to hook; both start at 0
        /// and change only through SetCue.
        /// </summary>
        protected int cueId;
        protected int outputActionIndex;

        /// <summary>
        /// Null before Build, after Destroy, or when no action was found; Destroy restores a
        /// handler only while this is set.
        /// </summary>
        protected OutputAction outputAction;
        /// <summary>
        /// The handler that was on DoFire before this host replaced it. It is cleared on Destroy
        /// only after being put back on the action, so a second Build never stores OnDoFire as the
        /// "original" and so never calls itself.
        /// </summary>
        private OutputAction.DoFireFn originalDoFire;

        /// <summary>
        /// One path for both real fires, which pass a value, and tests, which pass null; it is
        /// created once in the constructor.
        /// </summary>
        private readonly Action<int?> fireHandler;

        [ProtoContract]
        public class CueEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// The protobuf member numbers identify these fields in serialized data, so changing
            /// them would stop stored mementos from reading back.
            /// </summary>
            [ProtoMember(1)]
            private readonly int cueId;
            [ProtoMember(2)]
            private readonly int outputActionIndex;

            // Required for protobuf-net
            public CueEventSourceHostMemento()
            {
            }

            public CueEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                int cueId, int outputActionIndex)
                : base(eventRoutingId, parentRoutingId)
            {
                this.cueId = cueId;
                this.outputActionIndex = outputActionIndex;
            }

            public int CueId
            {
                get { return cueId; }
            }

            public int OutputActionIndex
            {
                get { return outputActionIndex; }
            }
        }

        public int CueId
        {
            get { return cueId; }
        }

        public int OutputActionIndex
        {
            get { return outputActionIndex; }
        }

        protected OutputAction GetOutputAction()
        {
            // Without a provider this returns null and Build hooks nothing; FindOutputAction may
            // also yield null.
            return (Singleton<EventManager>.Instance.IOActionProvider != null)
                ? Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(cueId, outputActionIndex)
                : null;
        }

        public CueEventSourceHost(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            cueId = 0;
            outputActionIndex = 0;

            fireHandler = HandleFire;
        }

        public override void Build()
        {
            // Destroy runs first so that the handler is back on the old action before a possibly
            // different action is hooked.
            Destroy();

            base.Build();

            outputAction = GetOutputAction();

            if (outputAction != null)
            {
                if (originalDoFire == null)
                {
                    originalDoFire = outputAction.DoFire;
                }
                outputAction.DoFire = OnDoFire;
            }
        }

        public override void Destroy()
        {
            if (outputAction != null)
            {
                // This restores exactly what Build saved, which may be null if the action had no
                // handler; the saved handler is then cleared.
                outputAction.DoFire = originalDoFire;
                originalDoFire = null;
                outputAction = null;
            }

            base.Destroy();
        }

        // Methods

        public override void InvokeTest(bool on)
        {
            if (on)
            {
                // A null value starts the pulse but skips the original handler; a test with on
                // false does nothing.
                fireHandler(null);
            }
        }

        private void FirePulse()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

                // Each fire assigns a new pulse instance rather than reusing one.
                CurrentStatus = new EventStatusPulseValueEventArgs();
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "ThreadCallback: Exception: {0}", e);

                // Whether the error is rethrown depends on the process setting; otherwise it is
                // only logged and the task ends normally.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // The debug name is cleared whether or not setting the status threw.
                ThreadManager.ClearDebugName();
            }
        }

        private void OnDoFire(int value)
        {
            fireHandler(value);
        }

        private void HandleFire(int? value)
        {
            // The pulse runs on a thread-pool task, off the caller's thread, so it may finish
            // before or after the original handler below.
            System.Threading.Tasks.Task.Run(new Action(RunPulse));

            // The original handler is skipped for tests (no value) and when the action had no
            // handler before it was hooked.
            if (originalDoFire != null && value.HasValue)
            {
                originalDoFire(value.Value);
            }
        }

        public void SetCue(int cueId, int outputActionIndex)
        {
            // For example, calling SetCue(5, 2) twice rebuilds only the first time, so the hook
            // stays in place.
            if (cueId != this.cueId || outputActionIndex != this.outputActionIndex)
            {
                Destroy();
                this.cueId = cueId;
                this.outputActionIndex = outputActionIndex;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // A memento of another type is ignored and the current cue is kept.
            var cueMemento = memento as CueEventSourceHostMemento;
            if (cueMemento != null)
            {
                SetCue(cueMemento.CueId, cueMemento.OutputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var cueSourceArgs = args as CueEventSourceSettingsValueEventArgs;
            if ((cueSourceArgs != null))
            {
                SetCue(cueSourceArgs.CueUniqueId, cueSourceArgs.OutputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new CueEventSourceHostMemento(EventRoutingId, ParentRoutingId,
                this.cueId, this.outputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(EventRoutingId, ParentRoutingId,
                this.cueId, this.outputActionIndex);
        }
        /// <summary>
        /// A duplicate gets cue and index 0, as after construction, instead of the original's cue.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new CueEventSourceSettingsValueEventArgs(EventRoutingId, ParentRoutingId,
                0, 0);
        }

        /// <summary>
        /// Used by FirePulse to log exceptions.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("CueOutputActionEventSourceHost");

        /// <summary>
        /// This gives Task.Run a parameterless action that calls FirePulse.
        /// </summary>
        private void RunPulse()
        {
            FirePulse();
        }

    }
}
