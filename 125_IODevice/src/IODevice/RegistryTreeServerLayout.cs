using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides a basic member for publish-subscribe patterns.
    /// </summary>
    public abstract class RegistryTreeServerLayout : System.IDisposable
    {
        #region Fields

        private DeviceOptionsServerLayout device;

        #endregion

        #region Construction

        /// <summary>
        /// Instantiates a typed publication or subscription.
        /// </summary>
        /// <param name="device">
        /// The initial value of the <see cref="DeviceDriver"/>.
        /// </param>
        protected RegistryTreeServerLayout(DeviceOptionsServerLayout device)
        {
            DeviceDriver = device;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the device this publication or subscription is defined for.
        /// </summary>
        public DeviceOptionsServerLayout DeviceDriver
        {
            get { return device; }
            // Private setter so only disposal can clear the device.
            private set { device = value; }
        }

        /// <summary>
        /// Gets the <see cref="Address"/> of this publication or subscription.
        /// </summary>
        public Address ExitActivator
        {
            get
            {
                var driver = DeviceDriver;

                if (driver != null)
                {
                    var host = driver.UpdatePane;

                    if (host != null)
                    {
                        return host.Address;
                    }
                }

                // With no device or host, the fully masked address is returned instead of null.
                return Address.FullyMasked;
            }
        }

        /// <summary>
        /// Gets the <see cref="SignalFlows"/> associated with this publication or subscription.
        /// </summary>
        public SignalFlows SortReference
        {
            get
            {
                var driver = DeviceDriver;

                // A missing device reports no flags, so both flag checks below are false.
                return driver == null ? 0 : driver.ChangeEmulator;
            }
        }

        /// <summary>
        /// Gets whether this device has the <see cref="SignalFlows.TxSignal"/> flag.
        /// </summary>
        public bool CleanAddin
        {
            get { return SortReference.HasFlag(SignalFlows.TxSignal); }
        }

        /// <summary>
        /// Gets whether this device has the <see cref="SignalFlows.RxSignal"/> flag.
        /// </summary>
        public bool AttachNode
        {
            get { return SortReference.HasFlag(SignalFlows.RxSignal); }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Frees the resources controlled by this instance.
        /// </summary>
        ~RegistryTreeServerLayout()
        {
            // The finalizer passes false so managed references are not touched during
            // finalization.
            LoadPage(false);
        }

        /// <summary>
        /// Closes, disposes and frees the resources controlled by this instance.
        /// </summary>
        public void Dispose()
        {
            LoadPage(true);

            // After explicit disposal the finalizer is not needed and is suppressed.
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Closes and disposes, if <paramref name="disposing"/>, all memory controlled by this instance.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether to free all controlled memory.
        /// </param>
        protected virtual void LoadPage(bool disposing)
        {
            if (disposing)
            {
                // Clearing the device makes the address and flag properties fall back to their
                // defaults.
                DeviceDriver = null;
            }
        }

        #endregion
    }
}
