using System;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Manages all resources and subscription for a callback instance plus keeps track of whether the callback instance meant to be subscribed at all.
    /// </summary>
    public abstract class ServiceCallback<TServiceContract> : IDisposable, ISubscribesToService
        where TServiceContract : ISubscribesServiceCallbacks
    {
        /// <summary>
        /// _lock
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Subscription state
        /// </summary>
        private bool _isSubscribed;

        /// <summary>
        /// Subscription State Changed Event
        /// </summary>
        private EventHandler subscriptionStateChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCallback{TServiceContract}" /> class. 
        /// </summary>
        protected ServiceCallback()
        {
        }

        /// <summary>
        /// Gets a value indicating whether is subscribed
        /// </summary>
        public bool IsSubscribed
        {
            get
            {
                return _isSubscribed;
            }

            private set
            {
                _isSubscribed = value;
            }
        }

        /// <summary>
        /// Subscribe to the service exposed by the <paramref name="service" /> instance if local state demands an subscription state change immediately
        /// </summary>
        public virtual void SubscribeToService(TServiceContract service)
        {
            lock (_lock)
            {
                // The flag check and the service call sit under one lock, so concurrent subscribes
                // make one SubscribeCallback call.
                if (IsSubscribed)
                {
                    return;
                }

                // If this throws, IsSubscribed stays false and no event is raised, so a later
                // attempt can retry.
                service.SubscribeCallback();
                IsSubscribed = true;
            }

            AnnounceSubscriptionStateChanged();
        }

        /// <summary>
        /// Unsubscribes from the service exposed by the <paramref name="service" /> instance if local state demands subscription state change immediately
        /// </summary>
        public virtual void UnsubscribeFromService(TServiceContract service)
        {
            lock (_lock)
            {
                if (!IsSubscribed)
                {
                    return;
                }

                // The flag is cleared before the service call, so if the call throws the state
                // still reads unsubscribed, and the throw skips the event.
                IsSubscribed = false;
                service.UnsubscribeCallback();
            }

            // The event is raised outside the lock, so handlers can call back in without
            // deadlocking.
            AnnounceSubscriptionStateChanged();
        }

        /// <summary>
        /// Handles disconnects resulting of the session between server and client being killed. In that case the server is incapable remove our callback channel
        /// </summary>
        public virtual void HandleDisconnectedFromService()
        {
            lock (_lock)
            {
                if (!IsSubscribed)
                {
                    return;
                }

                // The service is not called because the session is gone; only local state is
                // reset, so a reconnect will subscribe again.
                IsSubscribed = false;
            }

            AnnounceSubscriptionStateChanged();
        }


        /// <summary>
        /// Occurs when the subscription state has been altered
        /// </summary>
        public event EventHandler SubscriptionStateChanged
        {
            add
            {
                EventHandler spin;
                EventHandler value2;

                do
                {
                    spin = subscriptionStateChanged;
                    value2 = (EventHandler)Delegate.Combine(spin, value);
                }
                while (spin != System.Threading.Interlocked.CompareExchange(ref subscriptionStateChanged, value2, spin));
            }

            remove
            {
                EventHandler spin;
                EventHandler value2;

                do
                {
                    spin = subscriptionStateChanged;
                    value2 = (EventHandler)Delegate.Remove(spin, value);
                }
                while (spin != System.Threading.Interlocked.CompareExchange(ref subscriptionStateChanged, value2, spin));
            }
        }

        /// <summary>
        /// Raises the <see cref="SubscriptionStateChanged"/> event.
        /// </summary>
        protected virtual void OnSubscriptionStateChanged()
        {
            subscriptionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Clearing the field drops every handler, so no later announcement reaches old
            // subscribers.
            subscriptionStateChanged = null;
        }


        /// <summary>
        /// Schedules the changed event handler on the default thread pool so the initiator will remain unblocked
        /// </summary>
        private void AnnounceSubscriptionStateChanged()
        {
            // Handlers run on a pool thread and may run out of order with respect to rapid state
            // changes; they should read IsSubscribed rather than assume a transition.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName(this.GetType() + ".AnnounceSubscriptionStateChanged");

                    OnSubscriptionStateChanged();
                }
                catch (Exception)
                {
                    // This is only used for remote services. On release remote services needs to run in production mode
                    // and terminate if any exceptions are not handled.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }
    }
}
