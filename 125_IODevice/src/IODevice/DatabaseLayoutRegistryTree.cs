namespace PRIRORA.IODevice
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    /// <summary>
    /// Represents a disposable IO device.
    /// </summary>
    public abstract class DatabaseLayoutRegistryTree : IDisposable
    {
        private ContextLayoutRegistryTree deviceContext;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceContext">A reference to the device context that tagged this device. It will be bound to the <see cref="DeviceDriver"/> property.</param>
        protected DatabaseLayoutRegistryTree(ContextLayoutRegistryTree deviceContext)
        {
            DeviceDriver = deviceContext;
        }

        /// <summary>
        /// Gets the device context that tagged this device.
        /// </summary>
        public ContextLayoutRegistryTree DeviceDriver
        {
            get
            {
                return deviceContext;
            }

            private set
            {
                deviceContext = value;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="Address"/> of the device's host.
        /// </summary>
        public Address DisconnectDialog
        {
            get
            {
                var context = DeviceDriver;
                // With no context or domain, the fully masked address stands in for the host.
                return (context == null || ((Domain)context.TestComponentAndTestStream) == null) ? Address.FullyMasked : ((Domain)context.TestComponentAndTestStream).Address;
            }
        }

        /// <summary>
        /// Gets the flow direction of the device.
        /// </summary>
        public SignalFlows SortForm
        {
            get
            {
                // A missing context reports no flow in either direction.
                return DeviceDriver == null ? SignalFlows.Neither : DeviceDriver.InsertStreamAndTestStream;
            }
        }

        /// <summary>
        /// Gets whether the device can read from another device.
        /// </summary>
        /// <returns><c>true</c> if the device can be read from; otherwise <c>false</c>.</returns>
        public bool LoadWindow
        {
            get
            {
                return SortForm.HasFlag(SignalFlows.Incoming);
            }
        }

        /// <summary>
        /// Gets whether the device can write to another device.
        /// </summary>
        /// <returns><c>true</c> if the device can be written to; otherwise <c>false</c>.</returns>
        public bool QuoteSymbol
        {
            get
            {
                return SortForm.HasFlag(SignalFlows.Outgoing);
            }
        }

        /// <summary>
        /// Disposal cascade and destructor.
        /// </summary>
        ~DatabaseLayoutRegistryTree()
        {
            TestStream(false);
        }

        /// <summary>
        /// Implements <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            TestStream(true);
            // Suppresses the finalizer because cleanup already ran.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposal method.
        /// </summary>
        /// <param name="disposing">Whether to release managed resources.</param>
        protected virtual void TestStream(bool disposing)
        {
            if (disposing)
            {
                // Clearing the context afterwards makes the address and flow properties return
                // their fallback values.
                DeviceDriver = null;
            }
        }
    }
}
