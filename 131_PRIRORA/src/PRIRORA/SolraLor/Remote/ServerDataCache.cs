namespace PRIRORA.SolraLor.Remote
{
    using System;

    using Utils;

    /// <summary>
    /// Encapsulates caching data from a remote service, and the process of retrieving and updating that data.
    /// </summary>
    /// <typeparam name="TService">
    /// The type of service from which the data can be retrieved.
    /// </typeparam>
    public abstract class ServerDataCache<TService> where TService : class
    {
        #region Fields

        private readonly PaneSetServerLayout<TService> serviceAccessor;

        private EventHandler invalidated;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDataCache{TService}"/> class.
        /// </summary>
        /// <param name="serviceAccessor">
        /// An object which allows access to the remote service requested.
        /// </param>
        /// <param name="serviceSubscriber">
        /// An object capable of subscribing to the service to receive callbacks from it.
        /// </param>
        protected ServerDataCache(PaneSetServerLayout<TService> serviceAccessor, ISubscribesToService serviceSubscriber)
        {
            this.serviceAccessor = serviceAccessor;

            serviceSubscriber.Subscribed += this.OnServiceSubscribed;
            serviceSubscriber.Unsubscribed += this.OnServiceUnsubscribed;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Occurs when the cached data is invalidated.
        /// </summary>
        public event EventHandler Invalidated
        {
            add
            {
                var oldField = this.invalidated;
                EventHandler handler2;
                do
                {
                    handler2 = oldField;
                    var combinedDelegate = (EventHandler)Delegate.Combine(handler2, value);
                    oldField = System.Threading.Interlocked.CompareExchange(
                        ref this.invalidated, combinedDelegate, handler2);
                }
                while (oldField != handler2);
            }

            remove
            {
                var oldField = this.invalidated;
                EventHandler handler2;
                do
                {
                    handler2 = oldField;
                    var combinedDelegate = (EventHandler)Delegate.Remove(handler2, value);
                    oldField = System.Threading.Interlocked.CompareExchange(
                        ref this.invalidated, combinedDelegate, handler2);
                }
                while (oldField != handler2);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an object capable of accessing data from the remote service.
        /// </summary>
        protected PaneSetServerLayout<TService> ServiceAccessor => serviceAccessor;

        #endregion

        #region Methods Invoking EventHandlers

        private void OnServiceSubscribed(object o, EventArgs e)
        {
            this.SyncCacheWithService();
        }

        private void OnServiceUnsubscribed(object o, EventArgs e)
        {
            this.InvalidateCachedData();
        }

        /// <summary>
        /// Synchronizes the cached data with the service; called when the subscriber has subscribed.
        /// </summary>
        protected virtual void SyncCacheWithService()
        {
        }

        /// <summary>
        /// Invalidates the cached data and raises the <see cref="Invalidated"/> event;
        /// called when the subscriber has unsubscribed.
        /// </summary>
        protected virtual void InvalidateCachedData()
        {
            this.RaiseInvalidated();
        }

        #endregion

        private void RaiseInvalidated()
        {
            var handler = this.invalidated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
