namespace PRIRORA.SolraLor.Remote
{
    using System;
    using System.Threading.Tasks;

    using Utils;

    /// <summary>
    /// Defines a base class for objects capable of receiving callbacks from a service.
    /// </summary>
    /// <typeparam name="TServiceContract">
    /// The <see cref="System.ServiceModel.ServiceContractAttribute"/>-decorated interface which is implemented
    /// by the service.
    /// </typeparam>
    public abstract class ServiceCallback<TServiceContract>
        : IDisposable, ISubscribesToService
        where TServiceContract : ISubscribesServiceCallbacks
    {
        #region Events

        /// <summary>
        /// Occurs when the callback has subscribed to the service.
        /// </summary>
        public event EventHandler Subscribed;

        /// <summary>
        /// Occurs when the callback has unsubscribed from the service.
        /// </summary>
        public event EventHandler Unsubscribed;

        #endregion

        #region Public Methods

        /// <summary>
        /// Subscribes this callback object to the service and raises the Subscribed event asynchronously.
        /// </summary>
        /// <param name="service">
        /// The <see cref="System.ServiceModel.ServiceContractAttribute"/>-decorated interface which is implemented by
        /// the service.
        /// </param>
        public virtual void SubscribeToService(TServiceContract service)
        {
            service.SubscribeCallback();

            Task.Factory.StartNew(() => this.RaiseSubscribed());
        }

        /// <summary>
        /// Unsubscribes this callback object from the service and raises the Unsubscribed event asynchronously.
        /// </summary>
        /// <param name="service">
        /// The service described by the service contract.
        /// </param>
        public virtual void UnsubscribeFromService(TServiceContract service)
        {
            service.UnsubscribeCallback();

            Task.Factory.StartNew(() => this.RaiseUnsubscribed());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the Subscribed event.
        /// </summary>
        protected virtual void OnSubscribed()
        {
            var handler = this.Subscribed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the Unsubscribed event.
        /// </summary>
        protected virtual void OnUnsubscribed()
        {
            var handler = this.Unsubscribed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of the resources used by this object instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion

        private void RaiseSubscribed()
        {
            ToolbarEventArgsServerLayout.DisableWindow(this.GetType() + ".SubscribeToService");
            try
            {
                this.OnSubscribed();
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        private void RaiseUnsubscribed()
        {
            ToolbarEventArgsServerLayout.DisableWindow(this.GetType() + ".UnsubscribeFromService");
            try
            {
                this.OnUnsubscribed();
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Releases the event subscriptions held by this object.
        /// </summary>
        /// <param name="disposing">
        /// True when called from <see cref="Dispose()"/>.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Subscribed = null;
                this.Unsubscribed = null;
            }
        }

        #endregion
    }
}
