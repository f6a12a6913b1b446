/*
 * Routes command progress and client work requests for the project service.
 * NodeLoaderActivityService keeps one feedback entry per command ID and forwards each progress
 * update to that entry's handler. Once the command is finished or removed from the queue, it
 * reports 100, signals the entry's reset event and drops the entry. WindowStackActivityService
 * sends work requests to an in-process callback through a send queue.
 * BookmarkSettingsActivityService sends them to the callback channel of a WCF OperationContext,
 * which must be assigned first. Clone on either class shares the original's RequestTxRx.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Ranges;

    internal class NodeLoaderActivityService
    {
        private readonly PRIRORA.Severity.SeverityTraceSource trace;
        /// <summary>
        /// Feedback per command ID; an entry lives from LoadActivity until the first update that
        /// reports the command finished.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, PRIRORA.ProjectLib.ProgressFeedbackData> handlers =
            new System.Collections.Generic.Dictionary<int, PRIRORA.ProjectLib.ProgressFeedbackData>();
        public NodeLoaderActivityService(PRIRORA.Severity.SeverityTraceSource trace) => this.trace = trace;
        /// <summary>
        /// Only the first registration for an ID is kept; a later one is logged as an error and
        /// ignored, so the earlier handler and reset event stay in place.
        /// </summary>
        public void LoadActivity(int commandId, PRIRORA.ProjectLib.ProgressFeedbackData feedback)
        {
            if(!this.handlers.ContainsKey(commandId))
            {
                this.handlers[commandId] = feedback;
            }
            else
            {
                this.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void IncreaseAction(int commandId, PRIRORA.ProjectLib.ServerCommandData commandData)
        {
            // A command removed from the queue counts as finished, so its waiter is released just
            // as for a normal finish.
            bool finished = commandData.State == PRIRORA.ProjectLib.CommandState.CommandFinished ||
                                 commandData.State == PRIRORA.ProjectLib.CommandState.RemovedFromQueue;
            // Only a finished command reports 100; otherwise the completion percent goes through
            // RangeLimit with bounds 0 and 99, keeping 100 for the finished case.
            int percent = finished ? 100 : PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit(commandData.CompletionPercent,0,99);

            try
            {
                // Updates for an ID with no feedback entry, including any that arrive after the
                // finishing update removed it, are dropped without a trace.
                if(this.handlers.ContainsKey(commandId))
                {
                    PRIRORA.ProjectLib.ProgressFeedbackData feedback = this.handlers[commandId];
                    try
                    {
                        if (feedback.Handler != null)
                        {
                            feedback.Handler(this, new PRIRORA.NetworkTypes.IntValueEventArgs(percent));
                        }
                    }
                    finally
                    {
                        // The reset event is set before the entry is removed, so a waiter wakes even
                        // though later updates for this ID find nothing, and also when the handler throws.
                        if(finished)
                        {
                            feedback.CompletionResetEvent.Set();
                            this.handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from the handler or from signalling the reset event end here and are
                // only traced, so the caller of IncreaseAction never sees them.
                this.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                                          "Exception when calling event handler for command ID {0}: {1}", 
                                          commandId,
                                          ex);
            }
        }
    }

    /// <summary>
    /// Proxy client for an in-process callback; it counts as ready whenever a callback object
    /// exists.
    /// </summary>
    internal class WindowStackActivityService : PRIRORA.ProjectLib.ProxyClient
    {
        private readonly PRIRORA.ProjectLib.IProjectServiceCallback callback;

        public WindowStackActivityService(PRIRORA.ProjectLib.ProxyClientDetails details,
                                 System.Guid uniqueId,
                                 PRIRORA.ProjectLib.IProjectServiceCallback callback,
                                 System.Threading.ThreadPriority priority) : base(details, uniqueId)
        {
            this.callback = callback;
            // Each public construction creates a new request queue at the given thread priority;
            // only Clone shares an existing one.
            TxRx = new PRIRORA.ProjectLib.RequestTxRx("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Used by Clone so the copy reuses the same RequestTxRx instead of creating another.
        /// </summary>
        private WindowStackActivityService(PRIRORA.ProjectLib.ProxyClientDetails details,
                                 System.Guid uniqueId,
                                 PRIRORA.ProjectLib.IProjectServiceCallback callback,
                                 PRIRORA.ProjectLib.RequestTxRx txRx) : base(details, uniqueId)
        {
            this.callback = callback;
            TxRx = txRx;
        }

        public override bool CommsReady => callback != null;

        protected override void ExecuteWorkRequest(PRIRORA.ProjectLib.ClientWorkRequest request)
        {
            // The callback is not called here; delivery is enqueued on the send queue and happens
            // when that queue runs the task.
            TxRx.SendRequestQueue.EnqueueTask(() => SendToCallback(request));
        }

        protected override PRIRORA.ProjectLib.ProcessingStatus GetClientProcessingStatus(PRIRORA.ProjectLib.ClientWorkRequest request)
        {
            // The status query bypasses the send queue and calls the callback directly; the
            // request argument is not used.
            return callback.GetProcessingStatus();
        }

        public override PRIRORA.ProjectLib.ProxyClient Clone()
        {
            // The details are copied into a new ProxyClientDetails, while the unique ID, callback
            // and queue are shared with this instance.
            return new WindowStackActivityService(new PRIRORA.ProjectLib.ProxyClientDetails(Details), UniqueId, callback, TxRx);
        }

        private void SendToCallback(PRIRORA.ProjectLib.ClientWorkRequest request) 
        {
            this.callback.ExecuteWorkRequest(request);            
        }
    }

    /// <summary>
    /// Proxy client for a remote client reached through the callback channel of a stored WCF
    /// OperationContext; it counts as ready only while that context's channel is open.
    /// </summary>
    internal class BookmarkSettingsActivityService : PRIRORA.ProjectLib.ProxyClient
    {
        private System.ServiceModel.OperationContext context;
        public BookmarkSettingsActivityService(PRIRORA.ProjectLib.ProxyClientDetails details,
                                                   System.Guid uniqueId) : base(details, uniqueId)
        {
            TxRx = new PRIRORA.ProjectLib.RequestTxRx($"NetworkProxyClient {uniqueId} requests",
                                                 System.Threading.ThreadPriority.BelowNormal);
        }

        private BookmarkSettingsActivityService(PRIRORA.ProjectLib.ProxyClientDetails details,
                                                 System.Guid uniqueId,
                                                 PRIRORA.ProjectLib.RequestTxRx txRx) : base(details, uniqueId)
        {
            TxRx = txRx;
        }

        /// <summary>
        /// Must be set before any request is executed, since both request methods dereference it;
        /// Clone copies it to the new instance.
        /// </summary>
        public System.ServiceModel.OperationContext CurrentContext
        {
            get
            {
                return context;
            }
            set
            {
                context = value;                
            }
        }

        /// <summary>
        /// Null while no context is assigned, which makes IncreaseWindow and therefore CommsReady
        /// false.
        /// </summary>
        public System.ServiceModel.IContextChannel DeployDockingPane
        {
            get
            {
                if (CurrentContext == null)
                    return null;

                return CurrentContext.Channel;                
            }
        }
        public bool IncreaseWindow => DeployDockingPane != null && DeployDockingPane.State == System.ServiceModel.CommunicationState.Opened;
        public override bool CommsReady => IncreaseWindow;

        protected override void ExecuteWorkRequest(PRIRORA.ProjectLib.ClientWorkRequest request)
        {
            try
            {
                // Unlike the local client, this sends straight to the remote callback without
                // queueing; a failure is logged as a warning and rethrown to the caller.
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch(System.Exception ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", ex);
                throw;
            }            
        }

        protected override PRIRORA.ProjectLib.ProcessingStatus GetClientProcessingStatus(PRIRORA.ProjectLib.ClientWorkRequest request)
        {
            try
            {
                // The channel's operation timeout is set to the request's status timeout for this
                // call only; with StatusTimeoutSeconds of 5 the status call may wait 5 seconds,
                // and the finally block then sets it back to 60.
                DeployDockingPane.OperationTimeout = System.TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                                        request.StatusTimeoutSeconds, request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            } 
            catch (System.Exception ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", ex);
                throw;
            }
            finally
            {
                // Restores the 60-second timeout whether the call succeeded or threw; skipped if
                // no channel is available.
                if(DeployDockingPane != null)
                {
                    DeployDockingPane.OperationTimeout = System.TimeSpan.FromSeconds(60);
                }
            }
        }

        public override PRIRORA.ProjectLib.ProxyClient Clone()
        {
            return new BookmarkSettingsActivityService(new PRIRORA.ProjectLib.ProxyClientDetails(Details), UniqueId, TxRx)
                {
                    CurrentContext = CurrentContext
                };
        }
    }
}
