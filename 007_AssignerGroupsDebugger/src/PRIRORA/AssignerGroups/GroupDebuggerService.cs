/*
 * Exposes the group debugger to out-of-process clients over WCF, with one service object per
 * client session. A client calls Subscribe to have its callback channel receive the debugger's
 * status and node data events. It then calls the Request methods, which only queue work, and the
 * results come back later through the callback channel. GroupDebuggerWcfInterface hosts the
 * service on a named pipe binding when GroupDebugger.Initialise calls it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PerSessionManagedService = PRIRORA.NetworkServiceManagerLib.PerSessionManagedService;

namespace PRIRORA.AssignerGroups
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal class GroupDebugService : KeepAliveService, IGroupDebugService
    {
        private const int CurrentVersion = 1;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("GroupDebugService");
        private OperationContext m_operationContext;
        /// <summary>
        /// Guards subscribe and unsubscribe. A non-null m_operationContext is what marks the
        /// session as subscribed.
        /// </summary>
        private readonly object m_operationContextLock;

        public GroupDebugService()
        {
            m_operationContext = null;
            m_operationContextLock = new object();
        }

        public int GetVersion()
        {
            return CurrentVersion;
        }

        /// <summary>
        /// Repeat calls return early, so the handlers are added only once and a client never
        /// receives the same event twice. The channel's Closed and Faulted events unsubscribe
        /// automatically when the session ends.
        /// </summary>
        public void Subscribe()
        {
            lock (m_operationContextLock)
            {
                if (Subscribed)
                {
                    return;
                }

                m_operationContext = OperationContext.Current;
                m_operationContext.Channel.Closed += (s, e) => Unsubscribe();
                m_operationContext.Channel.Faulted += (s, e) => Unsubscribe();

                Singleton<GroupDebugger>.Instance.StatusUpdated +=
                    GroupDebuggerStatusUpdated;
                Singleton<GroupDebugger>.Instance.NodeDataUpdated +=
                    GroupDebuggerNodeDataUpdated;
            }
        }

        /// <summary>
        /// Can run more than once, from both Closed and Faulted. Removing a handler that isn't
        /// attached leaves the event unchanged, so extra calls have no effect.
        /// </summary>
        public void Unsubscribe()
        {
            lock (m_operationContextLock)
            {
                Singleton<GroupDebugger>.Instance.NodeDataUpdated -=
                    GroupDebuggerNodeDataUpdated;
                Singleton<GroupDebugger>.Instance.StatusUpdated -=
                    GroupDebuggerStatusUpdated;

                m_operationContext = null;
            }
        }

        public void RequestRootNode(RootNodeType rootNodeType)
        {
            Singleton<GroupDebugger>.Instance.RequestRootNode(rootNodeType);
        }

        public void RequestChildrenOf(RootNodeType rootNodeType, int nodeGuid)
        {
            Singleton<GroupDebugger>.Instance.RequestChildrenOf(rootNodeType, nodeGuid);
        }

        public void RequestDetailedData(RootNodeType rootNodeType, int nodeGuid)
        {
            Singleton<GroupDebugger>.Instance.RequestDetailedData(rootNodeType, nodeGuid);
        }

        private bool Subscribed => m_operationContext != null;

        /// <summary>
        /// Monitor locks are re-entrant, so Unsubscribe can take the same lock again from inside
        /// this one.
        /// </summary>
        ~GroupDebugService()
        {
            lock (m_operationContextLock)
            {
                if (Subscribed)
                {
                    Unsubscribe();
                }
            }
        }

        /// <summary>
        /// Runs on the thread that raised the event. Catching everything here stops a failing
        /// client from throwing back into the debugger's worker loop. Communication errors are
        /// logged at information level, and others as errors.
        /// </summary>
        private void GroupDebuggerStatusUpdated(object sender, string e)
        {
            try
            {
                IGroupDebugCallbackService callbackService = GetCallbackService();
                callbackService?.HandleStatusData(e);
            }
            catch (CommunicationException exception)
            {
                Trace.TraceInformation("GroupDebuggerStatusUpdated failed with {0}", exception);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "GroupDebuggerStatusUpdated failed with {0}",
                    exception);
            }
        }

        private void GroupDebuggerNodeDataUpdated(object sender,
            GroupTreeNodeData e)
        {
            try
            {
                IGroupDebugCallbackService callbackService = GetCallbackService();
                callbackService?.HandleNodeData(e);
            }
            catch (CommunicationException exception)
            {
                Trace.TraceInformation("GroupDebuggerNodeDataUpdated failed with {0}", exception);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "GroupDebuggerNodeDataUpdated failed with {0}",
                    exception);
            }
        }

        /// <summary>
        /// Reads the context once into a local because Unsubscribe may clear the field
        /// concurrently. Returns null, which drops the event, when not subscribed, when no callback
        /// channel is found, or when the client reports a version other than CurrentVersion. The
        /// version check is a call to the client on every event.
        /// </summary>
        private IGroupDebugCallbackService GetCallbackService()
        {
            var operationContext = m_operationContext;
            if (operationContext == null)
            {
                return null;
            }

            var callbackService =
                operationContext.GetCallbackChannel<IGroupDebugCallbackService>();
            if (callbackService == null)
            {
                return null;
            }

            if (callbackService.GetVersion() != CurrentVersion)
            {
                return null;
            }

            return callbackService;
        }
    }

    public class GroupDebuggerWcfInterface : Singleton<GroupDebuggerWcfInterface>
    {
        private PerSessionManagedService m_managedService;

        public GroupDebuggerWcfInterface()
        {
        }

        public static void Initialise()
        {
            Instance.OpenManagedService();
        }

        private void OpenManagedService()
        {
            // Creates one service instance per session, on a single large-message named pipe
            // binding.
            m_managedService =
                new PerSessionManagedService(typeof(GroupDebugService), typeof(IGroupDebugService),
                    new Binding[] {DefaultBindings.MakeLargeMessageNetPipeBinding()});
            m_managedService.OpenService();
        }
    }
}
