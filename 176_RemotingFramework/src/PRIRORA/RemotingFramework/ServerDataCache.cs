using System;

using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Provides caching for data obtained from service requests and invalidates the
    /// cached data if the service has been disconnected
    /// </summary>
    public abstract class ServerDataCache<TService>
        where TService : class
    {
        /// <summary>
        /// The accessor for communicating with the service
        /// </summary>
        private readonly IAccessesService<TService> serviceAccessor;

        /// <summary>
        /// Invalidated event handler
        /// </summary>
        private EventHandler invalidated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDataCache{TService}"/> class
        /// </summary>
        protected ServerDataCache(IAccessesService<TService> serviceAccessor, ISubscribesToService serviceSubscriber)
        {
            PriroraAssert.Assert(serviceSubscriber != null, "serviceSubscriber is null");

            // serviceAccessor is not checked and may be null; derived classes reading
            // ServiceAccessor must allow for that.
            this.serviceAccessor = serviceAccessor;

            // This subscription is never removed, so the subscriber holds a reference to this
            // cache for as long as the subscriber lives.
            serviceSubscriber.SubscriptionStateChanged += HandleSubscriptionStateChanged;
        }

        /// <summary>
        /// Gets the service accessor object
        /// </summary>
        protected IAccessesService<TService> ServiceAccessor
        {
            get
            {
                return serviceAccessor;
            }
        }

        /// <summary>
        /// Handles changes to the server subscription state
        /// </summary>
        private void HandleSubscriptionStateChanged(object sender, EventArgs eventArgs)
        {
            // The cast assumes the sender is the ISubscribesToService raising the event;
            // ServiceCallback raises with this and runs on a pool thread.
            if (((ISubscribesToService)sender).IsSubscribed)
            {
                // Syncing happens on every subscribe, including resubscribes after a reconnect.
                SyncCacheWithService();
            }
            else
            {
                InvalidateCachedData();
            }
        }

        /// <summary>
        /// Makes the cached data consistent with the corresponding data obtained from the service
        /// </summary>
        protected virtual void SyncCacheWithService()
        {
        }

        /// <summary>
        /// Invalidates the cached data
        /// </summary>
        protected virtual void InvalidateCachedData()
        {
            // Overrides must call the base method or the Invalidated event is never raised.
            OnInvalidated();
        }

        /// <summary>
        /// Occurs when the cached data becomes invalid
        /// </summary>
        public event EventHandler Invalidated
        {
            add
            {
                EventHandler spin;
                EventHandler value2;

                do
                {
                    spin = invalidated;
                    value2 = (EventHandler)Delegate.Combine(spin, value);
                }
                while (spin != System.Threading.Interlocked.CompareExchange(ref invalidated, value2, spin));
            }

            remove
            {
                EventHandler spin;
                EventHandler value2;

                do
                {
                    spin = invalidated;
                    value2 = (EventHandler)Delegate.Remove(spin, value);
                }
                while (spin != System.Threading.Interlocked.CompareExchange(ref invalidated, value2, spin));
            }
        }

        /// <summary>
        /// Raises the <see cref="Invalidated"/> event
        /// </summary>
        private void OnInvalidated()
        {
            // The null-conditional reads the field once, so an unsubscribe racing this call cannot
            // cause a null dereference.
            invalidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
