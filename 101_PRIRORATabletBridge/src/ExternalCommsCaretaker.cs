/*
 * Sets up the view model side of one tablet connection. Initialise asks the subclass for a root
 * view model built from the server's client capabilities, wraps the server in a ViewModelBridge,
 * and links the bridge, the server and the root view model to each other. Unless the subclass
 * opens a debug window instead, the root data loads on a background task. When that task finishes,
 * initial assignments run: first the shared static callback, then every IMakesInitialAssignments
 * node in the view model tree.
 */
using PRIRORA.Severity;
using PRIRORA.ViewModel.Common;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PRIRORA.TabletBridge
{
    public abstract class ExternalCommsCaretaker
    {
        public delegate void MakeInitialAssignmentsDelegate();
        /// <summary>
        /// Static, so one callback is shared by every caretaker and runs once for each instance
        /// that reaches MakeInitialAssignments.
        /// </summary>
        public static MakeInitialAssignmentsDelegate m_onMakeInitialAssignments;

        public BaseRootViewModel RootViewModel
        {
            get; private set;
        }

        public int InstanceIdentifier
        {
            get; private set;
        }

        protected ViewModelBridge m_vmBridge;

        private Task m_loadTask;

        public AsyncServerSocket GetAsyncServer()
        {
            return m_vmBridge?.GetAsyncServer();
        }

        public virtual void CleanUp()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "Cleaning up comms class " + InstanceIdentifier);
        }

        public virtual void Initialise(AsyncServerSocket serverInstance)
        {
            // A non-null bridge marks the instance as initialised, so repeat calls do nothing. If
            // no root view model is made, the bridge stays null and a later call tries again.
            if (m_vmBridge == null)
            {
                RootViewModel = CreateBaseRootViewModel(serverInstance.Capabilites);
                if (RootViewModel != null)
                {
                    this.InstanceIdentifier = serverInstance.InstanceIdentifier;

                    m_vmBridge = new ViewModelBridge(serverInstance);

                    // Runs before the bridge is handed to the server and given the root view
                    // model, so overrides see m_vmBridge set but not yet linked.
                    OnViewModelBridgeCreated();

                    serverInstance.ViewModelBridge = m_vmBridge;
                    m_vmBridge.RootViewModel = this.RootViewModel;

                    bool debugInstanceCreated = CreateDebugWindowInstance();

                    if (!debugInstanceCreated)
                    {
                        LoadRootData();
                        // Load catches its own exceptions, so the task ends normally and the
                        // assignments run even when loading failed.
                        m_loadTask.ContinueWith(t => MakeInitialAssignments(null, new EventArgs()));
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Error creating view model for tablet bridge");
                }
            }
        }

        protected virtual bool CreateDebugWindowInstance()
        {
            return false;
        }

        public void LoadRootData()
        {
            m_loadTask = Task.Factory.StartNew(() => {
                try
                {
                    Utils.ThreadManager.AddAndSetDebugName("TabletBridge data load");
                    RootViewModel.Load();
                }
                catch (Exception exception)
                {
                    s_trace.TraceEvent(TraceEventType.Critical, 0
                        , "Failed to load TabletBridge data: " + exception.Message);
                }
                finally {
                    Utils.ThreadManager.ClearDebugName();
                }
            });
        }

        protected virtual void MakeInitialAssignments(object sender, EventArgs e)
        {
            m_onMakeInitialAssignments?.Invoke();

            RootViewModel.PerformTreeAction<IMakesInitialAssignments>(assignmentsMaker => {
                assignmentsMaker.MakeInitialAssignments();
            });
        }

        private static readonly SeverityTraceSource s_trace =
                   new SeverityTraceSource("ExternalCommsCaretaker", SourceLevels.All);        
        protected abstract BaseRootViewModel CreateBaseRootViewModel(ClientCapabilites capabilites);
        protected abstract void OnViewModelBridgeCreated();
    }
}
