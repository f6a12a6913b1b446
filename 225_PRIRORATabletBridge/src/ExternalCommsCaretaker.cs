/*
 * Abstract base that binds a server socket to a root view model built by a subclass. Initialise
 * does its work once per instance. It creates the view model and wraps the socket in a
 * ViewModelBridge linked to both. Unless the debug-window hook returns true, it then loads the
 * data on a background task and afterwards runs the initial assignments: first the static
 * callback, then every tree item implementing IMakesInitialAssignments.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.TabletBridge
{
    public abstract class ExternalCommsCaretaker
    {
        public delegate void MakeInitialAssignmentsDelegate();
        /// <summary>
        /// Static, so one handler is shared by every caretaker instance; it is invoked before the
        /// tree-wide assignments each time a load completes.
        /// </summary>
        public static MakeInitialAssignmentsDelegate m_onMakeInitialAssignments;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ExternalCommsCaretaker", SourceLevels.All);

        public BaseRootViewModel RootViewModel { get; private set; }
        protected ViewModelBridge m_vmBridge;

        /// <summary>
        /// Set by LoadRootData; Initialise chains the initial assignments onto it, so it must be
        /// assigned before ContinueWith is reached.
        /// </summary>
        private Task m_loadTask;

        public int InstanceIdentifier { get; private set; }

        protected ExternalCommsCaretaker()
        {
        }

        protected abstract BaseRootViewModel CreateBaseRootViewModel(ClientCapabilites capabilites);
        protected abstract void OnViewModelBridgeCreated();

        public AsyncServerSocket GetAsyncServer()
        {
            return m_vmBridge == null ? null : m_vmBridge.GetAsyncServer();
        }

        public virtual void CleanUp()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "Cleaning up comms class " + InstanceIdentifier);
        }

        public virtual void Initialise(AsyncServerSocket serverInstance)
        {
            // Guard keeps repeat calls from rebuilding anything; if view model creation fails,
            // m_vmBridge stays null and a later call tries again.
            if (m_vmBridge == null)
            {
                RootViewModel = CreateBaseRootViewModel(serverInstance.Capabilites);
				
                if (RootViewModel != null)
                {
                    InstanceIdentifier = serverInstance.InstanceIdentifier;

                    m_vmBridge = new ViewModelBridge(serverInstance);
                    // Runs before the bridge is handed to the server and given the root view
                    // model, so overrides see m_vmBridge set but not yet linked.
                    OnViewModelBridgeCreated();

                    serverInstance.ViewModelBridge = m_vmBridge;
                    m_vmBridge.RootViewModel = RootViewModel;

                    if (!CreateDebugWindowInstance())
                    {
                        LoadRootData();

                        // The load started above runs on another task, so these assignments run
                        // once Load has finished.
                        m_loadTask.ContinueWith(t => MakeInitialAssignments(null, new EventArgs()));
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Error creating view model for tablet bridge");
                }
            }
        }

        /// <summary>
        /// Returning true skips both the data load and the initial assignments.
        /// </summary>
        protected virtual bool CreateDebugWindowInstance()
        {
            return false;
        }

        public void LoadRootData()
        {
            m_loadTask = Task.Factory.StartNew(LoadData);
        }

        protected virtual void MakeInitialAssignments(object sender, EventArgs e)
        {
            m_onMakeInitialAssignments?.Invoke();

            // Runs on the continuation's thread-pool thread, not on the thread that called
            // Initialise.
            RootViewModel.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
        }

        private void LoadData()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TabletBridge data load");
                
                RootViewModel.Load();
            }
            catch (Exception exception)
            {
                // Only the message is logged and the exception is swallowed, so the task still
                // ends normally and the initial-assignment continuation runs.
                s_trace.TraceEvent(TraceEventType.Critical, 0, "Failed to load TabletBridge data: " + exception.Message);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
