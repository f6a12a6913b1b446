/*
 * Base class for a WCF duplex service that remembers the operation contexts of subscribed clients
 * and broadcasts to their callback channels. A client's SubscribeCallback call stores its current
 * context, and UnsubscribeCallback removes the stored context with the same session id. Subclasses
 * call MakeAnnouncement, which queues a task on a PcActionQueue; the task invokes the given action
 * on every subscriber's callback channel and drops subscribers whose call throws. The subscriber
 * collection is locked on itself in subscribe, unsubscribe, broadcast and dispose. After Dispose,
 * announcements are refused.
 */
namespace PRIRORA.RemotingFramework
{
    using PRIRORA.UtilsLib;
    public abstract class ServiceWithCallback<TServiceCallback> : PRIRORA.NetworkUtils.Platform.KeepAliveService, System.IDisposable, ISubscribesServiceCallbacks where TServiceCallback : class
    {
        private readonly System.Diagnostics.TraceSource currentSession;
        /// <summary>
        /// Queue through which broadcasts are sent instead of calling clients inline in
        /// MakeAnnouncement; built from the service name and trace source at normal thread
        /// priority.
        /// </summary>
        private readonly PcActionQueue activeReason;
        /// <summary>
        /// Read without a lock in MakeAnnouncement and written in Dispose, so volatile makes
        /// another thread's write visible to the check.
        /// </summary>
        private volatile bool optionsDisposed = false;
        /// <summary>
        /// Stored contexts of subscribed clients; also the lock object for every read or change of
        /// the subscriber set.
        /// </summary>
        private readonly OperationContextCollection versionInitialized = new OperationContextCollection();
        /// <summary>
        /// Both arguments are asserted non-null; the name is used only to build the action queue.
        /// </summary>
        protected ServiceWithCallback(string name, System.Diagnostics.TraceSource traceSource)
        {
            PriroraAssert.Assert(name != null, "name is null");
            PriroraAssert.Assert(traceSource != null, "traceSource is null");
            currentSession = traceSource;
            activeReason = new PcActionQueue(name, traceSource, System.Threading.ThreadPriority.Normal);
        }
        /// <summary>
        /// Stores the context of the call in progress so AddStub can later reach that client's
        /// callback channel; it needs a current WCF operation context.
        /// </summary>
        private void DisconnectRegistry()
        {
            lock (versionInitialized)
            {
                this.versionInitialized.AddOperationContext(System.ServiceModel.OperationContext.Current);
            }
        }
        private void FormatFunction()
        {
            lock (versionInitialized)
            {
                // Each call has its own operation context, so the stored context is found by the
                // calling client's session.
                string sessionId = System.ServiceModel.OperationContext.Current.SessionId;
                // Only the first stored context with this session id is removed; with no match
                // nothing changes, so an unsubscribe without a prior subscribe does nothing.
                System.ServiceModel.OperationContext match = null;
                foreach (System.ServiceModel.OperationContext subscriber in this.versionInitialized)
                {
                    if (subscriber.SessionId == sessionId)
                    {
                        match = subscriber;
                        break;
                    }
                }
                if (match != null) this.versionInitialized.RemoveOperationContext(match);
            }
        }
        /// <summary>
        /// Returns true as soon as the broadcast task is queued, not when clients have received it;
        /// returns false after disposal or when queuing throws.
        /// </summary>
        protected bool MakeAnnouncement(System.Action<TServiceCallback> announcementAction)
        {
            PriroraAssert.Assert(announcementAction != null, "announcementAction is null");
            // This early check avoids touching the queue after Dispose, but Dispose can still run
            // between the check and EnqueueTask, which the first catch handles.
            if (optionsDisposed)
            {
                return false;
            }
            try
            {
                activeReason.EnqueueTask(() => AddStub(announcementAction));
            }
            catch (System.ObjectDisposedException ex)
            {
                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} was disposed while queuing announcement task, so announcement will not take place: {1}.", this, ex.Message);
                return false;
            }
            catch (System.InvalidOperationException ex)
            {
                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} failed to queue announcement task: {1}.", this, ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs the broadcast itself: each subscriber's typed callback channel is passed to the
        /// action, and every subscriber whose call throws is collected and removed.
        /// </summary>
        private void AddStub(System.Action<TServiceCallback> nameToken)
        {
            PriroraAssert.Assert(nameToken != null, "announcementAction is null");
            using (OperationContextCollection reasonCount = new OperationContextCollection())
            {
                // The lock is held across all client calls, so a slow client also delays
                // subscribes, unsubscribes and disposal until the broadcast ends.
                lock (versionInitialized)
                {
                    using (System.Collections.Generic.IEnumerator<System.ServiceModel.OperationContext> enumerator = versionInitialized.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            System.ServiceModel.OperationContext subscriber = enumerator.Current;
                            try
                            {
                                nameToken(subscriber.GetCallbackChannel<TServiceCallback>());
                            }
                            catch (System.ObjectDisposedException)
                            {
                                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Client of {0} has been disposed.", this);
                                reasonCount.AddOperationContext(subscriber);
                            }
                            catch (System.TimeoutException)
                            {
                                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Client of {0} has timed-out.", this);
                                reasonCount.AddOperationContext(subscriber);
                            }
                            catch (System.ServiceModel.CommunicationException communicationException)
                            {
                                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Communication with client of {0} has terminated: {1}.", this, communicationException.Message);
                                reasonCount.AddOperationContext(subscriber);
                            }
                            catch (System.Exception e)
                            {
                                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected exception notifying client: {0}", e.Message);
                                // When the process is set to end on unhandled exceptions, the
                                // exception is rethrown; this leaves the loop, so clients not yet
                                // reached get nothing and collected failures are not removed.
                                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }
                                reasonCount.AddOperationContext(subscriber);
                            }
                        }
                    }
                    // Failed subscribers are removed only after the loop, so the collection does
                    // not change while it is being enumerated.
                    foreach (System.ServiceModel.OperationContext faultingDriveLetters in reasonCount)
                    {
                        versionInitialized.RemoveOperationContext(faultingDriveLetters);
                    }
                }
            }
        }
        /// <summary>
        /// Exceptions are logged and not rethrown, so the client's subscribe call completes
        /// normally even if storing its context failed; the thread's debug name is always cleared.
        /// </summary>
        void ISubscribesServiceCallbacks.SubscribeCallback()
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("ServiceWithCallback.SubscribeCallback");
                DisconnectRegistry();
            }
            catch (System.Exception ex)
            {
                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"SubscribeCallback: Encountered exception {ex}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }
        /// <summary>
        /// Same handling as SubscribeCallback: failures are only logged and the debug name is
        /// cleared in finally.
        /// </summary>
        void ISubscribesServiceCallbacks.UnsubscribeCallback()
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("ServiceWithCallback.UnsubscribeCallback");
                FormatFunction();
            }
            catch (System.Exception ex)
            {
                currentSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"UnsubscribeCallback: Encountered exception {ex}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag is set before the queue is disposed, so new announcements are refused
                // instead of reaching a disposed queue.
                optionsDisposed = true;
                activeReason.Dispose();
                // Taking the lock makes disposal wait for any broadcast or subscription that is
                // running before the collection is disposed.
                lock (versionInitialized)
                {
                    versionInitialized.Dispose();
                }
            }
        }
    }
}
