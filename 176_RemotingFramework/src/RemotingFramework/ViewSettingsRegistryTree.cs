#region

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    ///     Service client that handles subscriptions and provides a general notify callback mechanism. Derive
    ///     from this and implement a notify callback (new method or existing). Within this method, call
    ///     <see cref="M:RemotingFramework.ViewSettingsRegistryTree`1.DisconnectDeployment(System.Action{`0})" />
    ///     with a delegate to your notify callback implementation. Also, don't forget to define a public event
    ///     within your derived class that signals when the callback is invoked. The suffix "Callback" in
    ///     methods and events is optional, but good practice.
    /// </summary>
    /// <typeparam name="TCallback">The callback interface that the service actually implements.</typeparam>
    public abstract class ViewSettingsRegistryTree<TCallback> : KeepAliveService, IDisposable, ISubscribesServiceCallbacks
        where TCallback : class
    {
        #region Data

        private readonly TraceSource trace;

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "taskQueue",
     Justification = "The disposal of this field is indirectly performed within the Dispose method")]
        private readonly ReferenceConverterStubLoader taskQueue;

        private readonly LineConverterRegistryTree subscribers = new LineConverterRegistryTree();

        private volatile bool disposed;

        #endregion

        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="endpointUrl">The service endpoint URL.</param>
        /// <param name="traceSource">
        ///     A trace source.
        /// </param>
        protected ViewSettingsRegistryTree(string endpointUrl, TraceSource traceSource)
        {
            trace = traceSource;
            taskQueue = new ReferenceConverterStubLoader(endpointUrl, traceSource, ThreadPriority.Normal);
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Explicit implementation, so subscribing is reachable only through
        /// ISubscribesServiceCallbacks.
        /// </summary>
        void ISubscribesServiceCallbacks.SubscribeCallback()
        {
            Subscribe();
        }

        void ISubscribesServiceCallbacks.UnsubscribeCallback()
        {
            Unsubscribe();
        }


        /// <summary>
        ///     <para>Disconnects from the service.</para>
        /// </summary>
        public void Dispose()
        {
            DeleteAssembly(true);
        }

        #endregion

        #region Internal

        private void Subscribe()
        {
            lock (subscribers)
            {
                // The subscriber is the current operation context, so this only works while
                // handling a call from that client.
                subscribers.DetachBookmark(OperationContext.Current);
            }
        }

        private void Unsubscribe()
        {
            lock (subscribers)
            {
                // Each call has its own operation context, so the stored context is found by the
                // calling client's session.
                string sessionId = OperationContext.Current.SessionId;
                OperationContext match = null;
                foreach (OperationContext subscriber in subscribers)
                {
                    if (subscriber.SessionId == sessionId)
                    {
                        match = subscriber;
                        break;
                    }
                }
                if (match != null) subscribers.JoinAspect(match);
            }
        }

        /// <summary>
        ///     Announces the known subscribers regarding an event.
        /// </summary>
        /// <param name="notify">Gets called for every subscriber found.</param>
        /// <returns>True if announcement takes place. False otherwise.</returns>
        protected bool DisconnectDeployment(Action<TCallback> notify)
        {
            // A Dispose that runs after this check and before queuing ends in the
            // ObjectDisposedException handler below.
            if (disposed)
                return false;

            try
            {
                // Announce runs later on the queue's thread, so a true result means the
                // announcement was queued, not that any subscriber received it.
                taskQueue.UnregisterEditor(() => Announce(notify));
            }
            catch (ObjectDisposedException ex)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} was disposed while queuing announcement task, so announcement will not take place: {1}.",
                    this, ex.Message);
                return false;
            }
            catch (InvalidOperationException ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} failed to queue announcement task: {1}.",
                    this, ex.Message);
                return false;
            }

            return true;
        }

        private void Announce(Action<TCallback> notify)
        {
            using (var failedSubscribers = new LineConverterRegistryTree())
            {
                // The lock is held across every notify call, so Subscribe, Unsubscribe and
                // disposal wait until each subscriber has been notified, has failed or has timed
                // out.
                lock (subscribers)
                {
                    foreach (OperationContext subscriber in subscribers)
                    {
                        try
                        {
                            // The callback channel is taken from the stored context each time a
                            // notification is sent.
                            notify(subscriber.GetCallbackChannel<TCallback>());
                        }
                        catch (ObjectDisposedException)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "Client of {0} has been disposed.",
                                this);
                            failedSubscribers.DetachBookmark(subscriber);
                        }
                        catch (TimeoutException)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "Client of {0} has timed-out.",
                                this);
                            failedSubscribers.DetachBookmark(subscriber);
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Unexpected exception notifying client: {0}", ex.Message);
                            // When this rethrows, the rest of the subscribers are not notified and
                            // the failures gathered so far are not removed.
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                            failedSubscribers.DetachBookmark(subscriber);
                        }
                    }

                    // Failed subscribers are removed only after the loop, so the collection being
                    // enumerated is not changed mid-iteration.
                    foreach (OperationContext subscriber in failedSubscribers) subscribers.JoinAspect(subscriber);
                }
            }
        }

        /// <summary>
        ///     <para>Disconnects from the service, as if you called Dispose().</para>
        /// </summary>
        protected virtual void DeleteAssembly(bool disposing)
        {
            if (disposing)
            {
                // Set before the queue is disposed, so later announcements return false at the
                // check instead of reaching a disposed queue.
                disposed = true;
                taskQueue.Dispose();
                // Taken so the subscriber list is not disposed while Announce is still enumerating
                // it.
                lock (subscribers)
                {
                    subscribers.Dispose();
                }
            }
        }

        #endregion

        #endregion
    }
}
