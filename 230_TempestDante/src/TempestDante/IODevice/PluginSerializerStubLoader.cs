/*
 * Sends subscribe and unsubscribe requests for one ConMon channel type to a ChannelsSubscriber,
 * one request per device name. The channel type is fixed at construction, and each call builds a
 * fresh SubscriptionRequest that pairs that type with the given name. Once disposed, both
 * operations throw ObjectDisposedException. Disposal drops the subscriber reference but sends no
 * unsubscribe request itself.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet.ConMon;
    using SolteRen.ConMon;
    using System;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;

    /// <summary>
    /// Configures and deconfigures device subscriptions.
    /// </summary>
    internal class PluginSerializerStubLoader
        : OutlineContextStubLoader
    {
        private PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber _subscriber;
        private readonly SolteRen.ConMon.ChannelType _channelType;
        /// <summary>
        /// Volatile, so a dispose on one thread is seen by ThrowIfDisposed checks on another.
        /// </summary>
        private volatile bool _disposed;

        private static readonly TraceSource _log = new SeverityTraceSource("TempestDante.IODevice.DeviceSubscriber", true);
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="subscriber">A <see cref="PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber"/> object.</param>
        /// <param name="channelType">The subscription channel type.</param>

        public PluginSerializerStubLoader(PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber subscriber, SolteRen.ConMon.ChannelType channelType)
        {
            _subscriber = subscriber;
            _channelType = channelType;
        }

        private SolteRen.ConMon.SubscriptionRequest CreateRequest(string deviceName)
        {
            return new
                SolteRen.ConMon.SubscriptionRequest(_channelType, deviceName);
        }

        /// <summary>
        /// Configures subscriptions for all registered channels for the specified device.
        /// </summary>
        /// <param name="deviceName">The Dante device name.</param>
        
        public void ExitSymbolAndTestStream(string deviceName)
        {
            // The check runs before anything else, so a disposed instance neither logs nor touches
            // its cleared subscriber.
            ThrowIfDisposed();
            _log.TraceEvent(TraceEventType.Information, 0, "Configuring {0} subscription for {1}.", _channelType, deviceName);
            _subscriber.Subscribe(CreateRequest(deviceName));
        }

        /// <summary>
        /// Deconfigures subscriptions for all registered channels for the specified device.
        /// </summary>
        /// <param name="deviceName">The Dante device name.</param>
        
        public void ExtractNetworkAndTestStream(string deviceName)
        {
            ThrowIfDisposed();
            _log.TraceEvent(TraceEventType.Information, 0, "Deconfiguring {0} subscription for {1}.", _channelType, deviceName);
            _subscriber.Unsubscribe(CreateRequest(deviceName));
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // A finalizer call (disposing false) or a repeated dispose skips the clearing
                // step. The finally block still forwards every call to the base class.
                if (!disposing || _disposed)
                {
                    return;
                }

                _subscriber = null;
                _disposed = true;
                
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (this._disposed)
            {
                
                throw new ObjectDisposedException(typeof(DirectoryServiceStubLoader).ToString());
            }
        }
    }
}
