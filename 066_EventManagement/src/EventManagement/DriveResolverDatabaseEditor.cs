/*
 * Turns each firing of an output action into a pulse status on this event source. Build looks up
 * the action by the two ids, keeps the action's existing DoFire delegate and installs RemoveDisk
 * in its place; Destroy puts the kept delegate back. Each fire goes through BatchBuildLine, which
 * posts the pulse on a thread-pool task and then passes the fire value on to the kept delegate.
 * The ids come from a memento or from settings args, and a change to either one rebuilds the hook.
 */
using System;
using System.Diagnostics; //TraceSource
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    /// <summary>
    /// This module simply passes state in through the audio OutputAction
    /// </summary>
    internal class DriveResolverDatabaseEditor : EventSourceHost
    {

        /// <summary>
        /// Cue unique id and output action index, the pair passed to FindOutputAction. Both start
        /// at zero, the same pair that CollateEventArgsForDuplication hands out.
        /// </summary>
        protected int idAvailable;
        protected int addressAvailable;
        protected OutputAction querySet;
        /// <summary>
        /// The DoFire delegate the action held before Build hooked it; null while no action is
        /// hooked.
        /// </summary>
        private OutputAction.DoFireFn keywordsCount;
        /// <summary>
        /// Always BatchBuildLine. Both the hooked fire path and InvokeTest call through it.
        /// </summary>
        private readonly Action<int?> nameCache;

        public DriveResolverDatabaseEditor(int outputID, int firstLog, SeverityTraceSource timerHandle)
            : base(outputID, firstLog, timerHandle)
        {
            idAvailable = 0;
            addressAvailable = 0;
            nameCache = BatchBuildLine;
        }

        /// <summary>
        /// Static trace source shared by every instance. It is used only for exceptions in
        /// PublishComponent.
        /// </summary>
        private static readonly SeverityTraceSource currentVariable = new SeverityTraceSource("CueOutputActionEventSourceHost");

        public int UncheckConfig
        {
            get { return idAvailable; }
        }

        public int ExitDomain
        {
            get { return addressAvailable; }
        }

        /// <summary>
        /// Returns null when the event manager has no IO action provider, and Build then hooks
        /// nothing.
        /// </summary>
        protected OutputAction IncreaseAssembly()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(idAvailable, addressAvailable);

            return null;
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            querySet = IncreaseAssembly();
            if (querySet != null)
            {
                // The delegate is captured only while none is held. Capturing again after a rebuild
                // on the same action would store RemoveDisk itself, so each fire would call back
                // into this host without end.
                if (keywordsCount == null)
                {
                    keywordsCount = querySet.DoFire;
                }
                querySet.DoFire = RemoveDisk;
            }
        }

        public override void Destroy()
        {
            if (querySet != null)
            {
                // Puts back the delegate captured in Build, then forgets it so the next Build
                // captures the delegate of whichever action it hooks.
                querySet.DoFire = keywordsCount;
                keywordsCount = null;
                querySet = null;
            }
            base.Destroy();
        }

        public override void InvokeTest(bool on)
        {
            if (on)
            {
                // Passing null pulses the status without calling the kept delegate, so a test
                // activation fires no real output. A call with false does nothing.
                nameCache(null);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task. Exceptions are traced and rethrown only when the process is
        /// set to end on unhandled exceptions; otherwise they are swallowed. The debug name is
        /// cleared in every case.
        /// </summary>
        private void PublishComponent()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");
                CurrentStatus = new EventStatusPulseValueEventArgs();
            }
            catch (Exception ex)
            {
                currentVariable.TraceEvent(TraceEventType.Error, (Int32)EventSourceHostTraceEvents.General, "ThreadCallback: Exception: {0}", ex);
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

        /// <summary>
        /// Installed as the action's DoFire. It forwards the fire value so that the action's
        /// original delegate still runs.
        /// </summary>
        private void RemoveDisk(int outputID)
        {
            nameCache(outputID);
        }

        private void BatchBuildLine(int? outputID)
        {
            // The pulse is posted before the kept delegate runs, so status publication does not
            // wait for it and the two may overlap.
            Task.Run(CheckActivator);

            // Skipped for test calls, which pass a null value, and when the action had no delegate
            // of its own.
            if (keywordsCount != null &&
                outputID.HasValue)
            {
                keywordsCount(outputID.Value);
            }
        }

        /// <summary>
        /// Rebuilds only when either id differs. Going from (3, 1) to (3, 1) does nothing, while
        /// (3, 1) to (4, 1) unhooks the old action, stores the new pair and hooks the action found
        /// for it.
        /// </summary>
        public void DisposeAssembly(int outputID, int firstLog)
        {
            if (idAvailable != outputID || addressAvailable != firstLog)
            {
                Destroy();
                idAvailable = outputID;
                addressAvailable = firstLog;
                Build();
            }
        }


        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            ReferenceServiceDatabaseEditor referenceDatabaseEditor = memento as ReferenceServiceDatabaseEditor;
            if (referenceDatabaseEditor != null)
            {
                DisposeAssembly(referenceDatabaseEditor.CloseEditor, referenceDatabaseEditor.OpenCommand);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            CueEventSourceSettingsValueEventArgs settingsEventArgs = args as CueEventSourceSettingsValueEventArgs;
            if (settingsEventArgs != null)
            {
                DisposeAssembly(settingsEventArgs.CueUniqueId, settingsEventArgs.OutputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new ReferenceServiceDatabaseEditor(m_eventRoutingId, m_parentRoutingId, idAvailable, addressAvailable);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, idAvailable, addressAvailable);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Zero ids, so the copy is not bound to the same output action as this source.
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }

        private void CheckActivator()
        {
            PublishComponent();
        }

        [ProtoBuf.ProtoContract]
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess",
         Justification = "Element order depends on ProtoContract attribute setting")]
        public class ReferenceServiceDatabaseEditor : EventSourceHostMemento
        {
            /// <summary>
            /// Cue unique id, read back through CloseEditor.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly int currentTimer;
            /// <summary>
            /// Output action index, read back through OpenCommand.
            /// </summary>
            [ProtoBuf.ProtoMember(2)]
            private readonly int propStoreCount;

            public ReferenceServiceDatabaseEditor()
            {
            }

            public ReferenceServiceDatabaseEditor(int outputID, int firstLog, int timerHandle, int namesInstance)
                : base(outputID, firstLog)
            {
                currentTimer = timerHandle;
                propStoreCount = namesInstance;
            }

            public int CloseEditor
            {
                get { return currentTimer; }
            }

            public int OpenCommand
            {
                get { return propStoreCount; }
            }
        }
    }
}
