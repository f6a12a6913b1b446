/*
 * Acts as a proxy client for a remote service client, reached through a stored OperationContext.
 * Work requests and status queries are sent synchronously over that context's callback channel.
 * CommsReady is true only while the channel exists and is Opened. A status query briefly sets the
 * channel's OperationTimeout to the request's own timeout and then resets it to 60 seconds.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    internal class DockingPaneConditionSet : ProxyClient
    {
        #region Member Variables

        private OperationContext _processingContext;

        #endregion

        #region Construction and Destruction

        public DockingPaneConditionSet(ProxyClientDetails details, System.Guid uniqueId)
            : base(details, uniqueId)
        {
            // Each instance gets its own queue at BelowNormal priority, named with its unique ID.
            TxRx = new RequestTxRx($"NetworkProxyClient {uniqueId} requests", ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Only Clone uses this constructor, so the clone shares its original's queue.
        /// </summary>
        private DockingPaneConditionSet(ProxyClientDetails details, System.Guid uniqueId,
            RequestTxRx existingTxRx) : base(details, uniqueId)
        {
            TxRx = existingTxRx;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Must be set before a work request or status query, because both dereference it.
        /// </summary>
        public OperationContext CurrentContext
        {
            get => _processingContext;
            set => _processingContext = value;
        }

        public IContextChannel GenerateProject
        {
            get { return CurrentContext?.Channel; }
        }

        /// <summary>
        /// True only for a non-null channel in the Opened state.
        /// </summary>
        public bool ResolveSymbol
        {
            get { return GenerateProject != null && GenerateProject.State == CommunicationState.Opened; }
        }

        public override bool CommsReady
        {
            get { return ResolveSymbol; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Any failure from the callback channel is logged and then rethrown with `throw;`, which
        /// keeps the original stack trace.
        /// </summary>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", ex);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // Example: StatusTimeoutSeconds of 5 gives a 5-second limit for this one call.
                GenerateProject.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);

                Trace.TraceEvent(TraceEventType.Information, 0,
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                    request.StatusTimeoutSeconds, request.Description);

                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", ex);
                throw;
            }
            finally
            {
                // The finally block always resets the timeout to 60 seconds, whatever it was
                // before the call, and checks for a null channel before doing so.
                if (GenerateProject != null)
                {
                    GenerateProject.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The clone shares the same OperationContext and therefore the same channel.
            return new DockingPaneConditionSet(new ProxyClientDetails(Details), UniqueId, TxRx)
            {
                CurrentContext = CurrentContext
            };
        }

        #endregion
    }
}
