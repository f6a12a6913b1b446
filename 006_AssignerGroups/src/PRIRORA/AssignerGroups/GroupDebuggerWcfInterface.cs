/*
 * Hosts the group debugger as a WCF service, with one GroupDebugService instance per session,
 * using the binding from DefaultBindings.MakeLargeMessageNetPipeBinding. A client calls Subscribe
 * to have the deployment queue's status and node-data events forwarded to its callback channel.
 * The Request methods queue work whose results arrive through those callbacks. Closing or faulting
 * the channel, calling Unsubscribe, or finalizing the object detaches the handlers. Messages are
 * sent only while subscribed and only to a client that reports CurrentVersion, and failures to
 * send are traced, not rethrown.
 */
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.AssignerGroups
{
        using PRIRORA.NetworkServiceManagerLib;
        using PRIRORA.NetworkUtils;
        using PRIRORA.Severity;
        using PRIRORA.UtilsLib;
        using AssignerGroups;

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class GroupDebugService : KeepAliveService, IGroupDebugService
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("GroupDebugService");

        public int GetVersion()
        {
            return CurrentVersion;
        }

        public void Subscribe()
        {
            lock (m_operationContextLock)
            {
                // A second Subscribe on the same session returns early, so the handlers are not
                // attached twice and messages are not sent twice.
                if (Subscribed)
                    return;
                // OperationContext.Current is only available during a service call, so it is
                // stored here for callbacks that are raised later from other threads.
                m_operationContext = OperationContext.Current;
                m_operationContext.Channel.Closed += OnChannelClosed;
                m_operationContext.Channel.Faulted += OnChannelClosed;
                Singleton<DeploymentQueue>.Instance.nextMessage += GroupDebuggerStatusUpdated;
                Singleton<DeploymentQueue>.Instance.activeOutput += GroupDebuggerNodeDataUpdated;
            }
        }

        public void Unsubscribe()
        {
            lock (m_operationContextLock)
            {
                // Removing a handler that was never added has no effect on a C# event, so calling
                // this while not subscribed only clears the stored context.
                Singleton<DeploymentQueue>.Instance.activeOutput -= GroupDebuggerNodeDataUpdated;
                Singleton<DeploymentQueue>.Instance.nextMessage -= GroupDebuggerStatusUpdated;
                m_operationContext = null;
            }
        }

        private void OnChannelClosed(object sender, System.EventArgs e)
        {
            Unsubscribe();
        }

        public void RequestRootNode(RootNodeType rootNodeType)
        {
            Singleton<DeploymentQueue>.Instance.OpenCommand(rootNodeType);
        }

        public void RequestChildrenOf(RootNodeType rootNodeType, int nodeGuid)
        {
            Singleton<DeploymentQueue>.Instance.TestDrive(rootNodeType, nodeGuid);
        }

        public void RequestDetailedData(RootNodeType rootNodeType, int nodeGuid)
        {
            Singleton<DeploymentQueue>.Instance.QuoteProject(rootNodeType, nodeGuid);
        }

        private bool Subscribed
        {
            get { return m_operationContext != null; }
        }

        private OperationContext m_operationContext;
        private readonly object m_operationContextLock = new object();
        
        const int CurrentVersion = 1;
        ~GroupDebugService()
        {
            lock(m_operationContextLock)
            {
                // Unsubscribe takes the same lock again, which a Monitor allows on the thread that
                // already holds it.
                if (Subscribed)
                    Unsubscribe();
            }
        }

        private void GroupDebuggerStatusUpdated(object sender, string e)
        {
            try
            {
                // Returns null when the session is not subscribed or the client's version differs,
                // and in that case the message is dropped.
                IGroupDebugCallbackService callbackService = GetCallbackService();
                if (callbackService != null)
                    callbackService.HandleStatusData(e);
            }
            catch (CommunicationException ce)
            {
                // A communication failure, such as a client that has gone away, is traced as
                // information and any other error as an error. Neither propagates back into the
                // code that raised the event.
                s_trace.TraceInformation("GroupDebuggerStatusUpdated failed with {0}", ce);
            }
            catch (System.Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GroupDebuggerStatusUpdated failed with {0}", ex);
            }
        }
        private void GroupDebuggerNodeDataUpdated(object sender, GroupTreeNodeData e)
        {
            try
            {
                IGroupDebugCallbackService callbackService = GetCallbackService();
                if (callbackService != null)
                    callbackService.HandleNodeData(e);
            }
            catch (CommunicationException ce)
            {
                s_trace.TraceInformation("GroupDebuggerNodeDataUpdated failed with {0}", ce);
            }
            catch (System.Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GroupDebuggerNodeDataUpdated failed with {0}", ex);
            }
        }

        private IGroupDebugCallbackService GetCallbackService()
        {
            if(!Subscribed)
                return null;

            var callbackService = m_operationContext.GetCallbackChannel<IGroupDebugCallbackService>();
            if(callbackService == null)
                return null;

            // Asks the client for its version on every message, and a mismatch means nothing is
            // sent.
            return callbackService.GetVersion() != CurrentVersion ? null : callbackService;
        }
    }

    /// <summary>
    /// Initialise creates the managed service for GroupDebugService and opens it, keeping the
    /// service object in m_managedService.
    /// </summary>
    public class GroupDebuggerWcfInterface : Singleton<GroupDebuggerWcfInterface>
    {
        public static void Initialise()
        {
            Instance.StartService();
        }

        private void StartService()
        {
            m_managedService = new PerSessionManagedService(typeof(GroupDebugService), typeof(IGroupDebugService), new Binding[] { DefaultBindings.MakeLargeMessageNetPipeBinding() });
            m_managedService.OpenService();
        }

        private PerSessionManagedService m_managedService;
    }
}
