/*
 * Makes an event source pulse each time a particular output action fires; the action is found by
 * two ids through the event manager's IO action provider. Build looks the action up, keeps its
 * current DoFire delegate and installs RemoveLine in its place, while Destroy puts the kept
 * delegate back. When the action fires, FormatCommand starts a task that sets a pulse as
 * CurrentStatus and then calls the kept delegate with the same value, so the action still runs its
 * own handler. Both configuration paths go through CloseDrive, which rebuilds only when an id
 * changes; the memento and the settings args carry the two ids.
 */
using System;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;
using System.Threading.Tasks;

namespace EventManagement
{
    class DomainFactory : EventSourceHost
    {
        /// <summary>
        /// Trace source for exceptions raised while setting the pulse on the background task.
        /// </summary>
        private static readonly SeverityTraceSource childValues = new SeverityTraceSource("CueOutputActionEventSourceHost");
        /// <summary>
        /// First id passed to FindOutputAction and exposed as DeployActivity; 0 until configured.
        /// </summary>
        protected int childContainer;
        /// <summary>
        /// Second id passed to FindOutputAction and exposed as ViewBuilder; 0 until configured.
        /// </summary>
        protected int linePosition;

        /// <summary>
        /// Action currently hooked; null when the lookup found none or after Destroy.
        /// </summary>
        protected OutputAction activeLine;
        /// <summary>
        /// DoFire delegate the action held before Build replaced it; it is called after each pulse
        /// and restored by Destroy.
        /// </summary>
        private OutputAction.DoFireFn addressHeader;
        /// <summary>
        /// Set once to FormatCommand in the constructor; both real firings and tests go through it.
        /// </summary>
        private readonly Action<int?> activeWindow;

        public DomainFactory(int activeManager, int wrapperSet)
            : base(activeManager, wrapperSet)
        {
            childContainer = 0;
            linePosition = 0;
            activeWindow = FormatCommand;
        }

        public int DeployActivity
        {
            get { return childContainer; }
        }

        public int ViewBuilder
        {
            get { return linePosition; }
        }

        /// <summary>
        /// Returns null when the event manager has no IO action provider; otherwise returns
        /// whatever the provider finds for the two ids.
        /// </summary>
        protected OutputAction EnableIcon()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(childContainer, linePosition);
            }
            return null;
        }

        public override void Build()
        {
            // Destroy runs first, so any previously hooked action gets its own handler back before
            // a new lookup.
            Destroy();
            base.Build();
            activeLine = EnableIcon();
            if (activeLine != null)
            {
                // The handler is captured only while no handler is held, so a rebuild never stores
                // RemoveLine as the handler to restore or chain to.
                if (addressHeader == null)
                {
                    addressHeader = activeLine.DoFire;
                }
                activeLine.DoFire = RemoveLine;
            }
        }

        public override void Destroy()
        {
            if (activeLine != null)
            {
                // Restores the handler captured in Build for this action, then forgets both so the
                // next Build captures the handler of whichever action it hooks.
                activeLine.DoFire = addressHeader;
                activeLine = null;
                addressHeader = null;
            }
            base.Destroy();
        }

        /// <summary>
        /// A test with on pulses the source but passes null, so the kept handler is not called; a
        /// test with off does nothing.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if (on)
            {
                activeWindow.Invoke(null);
            }
        }

        /// <summary>
        /// Runs on the task started by FormatCommand and names that thread for debugging while it
        /// sets a fresh pulse. Exceptions are traced and are rethrown only when
        /// ProcessUtil.UnhandledExceptionsTerminateProcess is set; the debug name is cleared in
        /// every case.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");
                CurrentStatus = new EventStatusPulseValueEventArgs();
            }
            catch (Exception x)
            {
                childValues.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", x);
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
        /// Installed as the hooked action's DoFire; it forwards the fired value, so the kept
        /// handler receives it.
        /// </summary>
        private void RemoveLine(int activeManager)
        {
            activeWindow.Invoke(activeManager);
        }

        /// <summary>
        /// The pulse runs on the thread pool, so its order relative to the kept handler is not
        /// fixed. A null value, as passed by tests, skips the kept handler.
        /// </summary>
        private void FormatCommand(int? activeManager)
        {
            Task.Run(new Action(ReduceOutline));
            if (addressHeader != null && activeManager != null)
            {
                addressHeader.Invoke(activeManager.Value);
            }
        }

        /// <summary>
        /// Rebuilds only when either id differs. For example, going from (5, 2) to (5, 2) keeps the
        /// current hook, while going from (5, 2) to (5, 3) unhooks the old action and hooks the new
        /// one.
        /// </summary>
        public void CloseDrive(int activeManager, int wrapperSet)
        {
            if (childContainer != activeManager || linePosition != wrapperSet)
            {
                Destroy();
                childContainer = activeManager;
                linePosition = wrapperSet;
                Build();
            }
        }

        /// <summary>
        /// A memento of any other type is ignored and the current hook stays.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            if (memento is SelectionScope selectionState)
            {
                CloseDrive(selectionState.ProcessPartition, selectionState.ReduceCommand);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            if (args is CueEventSourceSettingsValueEventArgs typedArgs)
            {
                CloseDrive(typedArgs.CueUniqueId, typedArgs.OutputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new SelectionScope(m_eventRoutingId, m_parentRoutingId, childContainer, linePosition);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, childContainer, linePosition);
        }

        /// <summary>
        /// Carries 0 and 0 in place of the current ids, so a duplicated source starts unconfigured
        /// rather than bound to the same action.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }

        private void ReduceOutline()
        {
            SaveConfig();
        }

        /// <summary>
        /// Protobuf memento holding the two action ids as members 1 and 2.
        /// </summary>
        [ProtoContract]
        public class SelectionScope : EventSourceHostMemento
        {
            [ProtoMember(1)] private readonly int valuesHeader;
            [ProtoMember(2)] private readonly int parentNames;

            public SelectionScope()
            {
            }

            public SelectionScope(int activeManager, int wrapperSet, int outputDisposed, int optionsCollection) : base(activeManager, wrapperSet)
            {
                valuesHeader = outputDisposed;
                parentNames = optionsCollection;
            }

            public int ProcessPartition
            {
                get { return valuesHeader; }
            }

            public int ReduceCommand
            {
                get { return parentNames; }
            }
        }
    }
}
