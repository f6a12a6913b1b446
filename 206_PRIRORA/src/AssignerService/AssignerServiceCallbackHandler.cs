/*
 * Receives callbacks from the Assigner service and forwards them to the local IAssignerLibSpecific
 * or to the AssignerClient. Proxy display messages are handed to thread-pool tasks, so the
 * callback returns at once. Batch displays run inline on the callback thread. Direct data is
 * dispatched through a per-type handler table that RegisterDirectDataHandler fills, one handler
 * per type. Because ConcurrencyMode.Single lets WCF deliver only one callback at a time, pushing
 * work onto tasks keeps later callbacks from waiting behind it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace PRIRORA.AssignerService
{
    /// <summary>
    /// Callback class for AssignerService. Called by AssignerService.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = true, ConcurrencyMode = ConcurrencyMode.Single)]
    public class AssignerServiceCallbackHandler : KeepAliveService, IAssignerServiceCallback
    {
        #region Private variables
        /// <summary>
        /// Returned unchanged by AssignerServiceCallbackVersion so the service side can compare it
        /// against the callback contract it expects.
        /// </summary>
        private const int assignerServiceCallbackVersionNumber = 4;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerServiceCallbackHandler");

        /// <summary>
        /// May be null, in which case both proxy callbacks and the batch callback do nothing.
        /// </summary>
        private readonly IAssignerLibSpecific assignerLib;
        /// <summary>
        /// Must be non-null: ReturnDirectData reads its Name for tracing and PleaseResynchronise
        /// calls it directly.
        /// </summary>
        private readonly AssignerClient assignerClient;

        /// <summary>
        /// Holds at most one handler per DirectDataType. The dictionary itself is the lock object
        /// for both registering and dispatching.
        /// </summary>
        private readonly Dictionary<DirectDataType, Action<DirectDataEventArgs>> directDataHandlerCallbacks = new Dictionary<DirectDataType, Action<DirectDataEventArgs>>();
        #endregion

        /// <summary>
        /// Create a new callback handler
        /// </summary>
        /// <param name="assigner">The IAssignerLibSpecific that is handling callbacks</param>
        /// <param name="client">The client we are keeping alive</param>
        public AssignerServiceCallbackHandler(IAssignerLibSpecific assigner, AssignerClient client)
        {
            assignerLib = assigner;
            assignerClient = client;
        }

        /// <summary>
        /// Get the callback version number (to check compatibility)
        /// </summary>
        /// <returns>The callback version number</returns>
        public int AssignerServiceCallbackVersion() => assignerServiceCallbackVersionNumber;

        #region External callbacks
        /// <summary>
        /// Return a message
        /// </summary>
        /// <param name="mess">Message from AssignerService </param>
        public void ReturnMessage(string mess)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "got message \"{0}\"", mess);
        }

        /// <summary>
        /// run ProxyDisplayMessage
        /// </summary>
        public void ReturnProxyDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e)
        {
            try
            {
                // With no assigner lib, the message is dropped without any trace output.
                if (assignerLib != null)
                {
                    // The task is discarded, so the callback returns before injection happens. Any
                    // exception from the injection must therefore be caught inside the task body,
                    // because nothing awaits it.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            // Names the pool thread for debugging. The finally block clears the
                            // name so the pooled thread does not carry it into later, unrelated
                            // work.
                            ThreadManager.AddAndSetDebugName("ReturnProxyDisplayMessage");
                            assignerLib.InjectProxyDisplayMessage(clientsIdeaOfServerLocation, functionHandle, e);
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ReturnProxyDisplayMessage: {0}", ex);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Only reached if creating or scheduling the task throws; failures during
                // injection are logged inside the task instead.
                trace.TraceEvent(TraceEventType.Error, 0, "ReturnProxyDisplayMessage failed with {0}", ex);
            }
        }

        /// <summary>
        /// run ProxyAllDisplayMessage
        /// </summary>
        public void ReturnProxyAllDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e)
        {
            // Follows the same pattern as ReturnProxyDisplayMessage but calls the all-displays
            // injection.
            try
            {
                if (assignerLib != null)
                {
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("ReturnProxyAllDisplayMessage");
                            assignerLib.InjectProxyAllDisplayMessage(clientsIdeaOfServerLocation, functionHandle, e);
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ReturnProxyAllDisplayMessage: {0}", ex);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReturnProxyAllDisplayMessage failed with {0}", ex);
            }
        }

        /// <summary>
        /// Run HandleBatchDisplay
        /// </summary>
        public void ReturnBatch(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch)
        {
            // Unlike the proxy messages, this runs synchronously on the callback thread, so a slow
            // HandleBatchDisplay delays every later callback.
            assignerLib?.HandleBatchDisplay(serverInstanceId, clientsIdeaOfServerLocation, batch);
        }

        /// <summary>
        /// Return some direct data
        /// </summary>
        public void ReturnDirectData(DirectDataType type, DirectDataEventArgs e)
        {
            try
            {
                // Reads assignerClient.Name, so a null client throws here; the exception is caught
                // and logged below.
                trace.TraceEvent(TraceEventType.Information, 0, "ReturnDirectData (client {0}) called with data type {1}", assignerClient.Name, type);

                lock (directDataHandlerCallbacks)
                {
                    // Types with no registered handler are ignored. The handler runs while the
                    // lock is held, so registrations from other threads wait until it returns.
                    if (directDataHandlerCallbacks.TryGetValue(type, out Action<DirectDataEventArgs> action)) action(e);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by a registered handler end up here and are logged rather than
                // passed back to the service.
                trace.TraceEvent(TraceEventType.Error, 0, "ReturnDirectData failed with {0}", ex);
            }
        }

        /// <summary>
        /// Register a handler for direct data of a certain type
        /// </summary>
        public void RegisterDirectDataHandler(DirectDataType type, Action<DirectDataEventArgs> handler)
        {
            lock (directDataHandlerCallbacks)
            {
                // A second registration for the same type throws rather than replacing the first
                // handler.
                if (directDataHandlerCallbacks.ContainsKey(type)) throw new InvalidOperationException("An action for this type is already reigstered.");
                directDataHandlerCallbacks[type] = handler;
            }
        }

        /// <summary>
        /// Keep public interface in sync
        /// </summary>
        public void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation) => assignerClient.RequestResynchronise();
        #endregion
    }
}
