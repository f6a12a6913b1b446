using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Accepts subscriptions for arbitrary device names and minds the configuration that has been
    /// established for each subscribed device in the <see cref="ChannelsSubscriber"/> passed to its
    /// constructor.
    /// </summary>
    internal class SymbolHelperActivityService : DisposableObject
    {
        private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.DeviceSubscriber");
        /// <summary>
        /// Cleared on dispose; all public methods check ThrowIfDisposed before using it.
        /// </summary>
        private ChannelsSubscriber subscriber;
        private readonly ChannelType channelType;
        /// <summary>
        /// Volatile so a dispose on another thread is seen by ThrowIfDisposed without a lock.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// Constructs an instance of <see cref="SymbolHelperActivityService"/> with the specified <paramref name="channelsSubscriber"/> and
        /// <paramref name="subscribedChannelType"/>.
        /// </summary>
        /// <param name="channelsSubscriber">
        /// <see cref="ChannelsSubscriber"/> through which to manage <see cref="ConMon"/> configuration.
        /// </param>
        /// <param name="subscribedChannelType">
        /// Identifies the <see cref="ConMon"/> <see cref="ChannelType"/> to subscribe to.
        /// </param>
        public SymbolHelperActivityService(ChannelsSubscriber channelsSubscriber, ChannelType subscribedChannelType)
        {
            subscriber = channelsSubscriber;
            channelType = subscribedChannelType;
        }

        /// <summary>
        /// A new request is built per call, so subscribe and unsubscribe for the same name carry
        /// the same channel type and device name.
        /// </summary>
        private SubscriptionRequest CreateRequest(string deviceName)
        {
            return new SubscriptionRequest(channelType, deviceName);
        }

        /// <summary>
        /// Arranges for this object's containing <see cref="ChannelsSubscriber"/> to be configured to subscribe to the
        /// <see cref="ConMon.ChannelType"/> with which this object is configured when constructed, on each device by the name of
        /// <paramref name="deviceName"/>.
        /// </summary>
        /// <param name="deviceName">
        /// The name of a device configure a <see cref="ConMon"/> subscription to.
        /// </param>
        public void FreeDomainAndClonePane(string deviceName)
        {
            // Throws ObjectDisposedException once disposed, instead of failing on the cleared
            // subscriber.
            ThrowIfDisposed();
            trace.TraceEvent(TraceEventType.Information, 0, "Configuring {0} subscription for {1}.", channelType, deviceName);
            subscriber.Subscribe(CreateRequest(deviceName));
        }

        /// <summary>
        /// Arranges for this object's containing <see cref="ChannelsSubscriber"/> to be configured to unsubscribe to the
        /// <see cref="ConMon.ChannelType"/> with which this object is configured when constructed, on each device by the name of
        /// <paramref name="deviceName"/>.
        /// </summary>
        /// <param name="deviceName">
        /// The name of a device configure a <see cref="ConMon"/> subscription to.
        /// </param>
        public void BuildStreamAndClonePane(string deviceName)
        {
            // Throws ObjectDisposedException once disposed, instead of failing on the cleared
            // subscriber.
            ThrowIfDisposed();
            trace.TraceEvent(TraceEventType.Information, 0, "Deconfiguring {0} subscription for {1}.", channelType, deviceName);
            subscriber.Unsubscribe(CreateRequest(deviceName));
        }

        /// <summary>
        /// Releases resources held by this object.
        /// </summary>
        /// <param name="canDisposeManagedResources">
        /// <see langword="true"/> if called from an implicit or explicit call on the
        /// <see langword="IDisposable.Dispose"/> method of the <see langword="IDisposable"/> implementation of
        /// this object.
        /// <see langword="false"/> if called from a finalizer associated with an instance of this object's containing type,
        /// exclusively.
        /// </param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Repeat disposal and finalizer calls skip the managed cleanup, but the base class
                // is still called through the finally block.
                if (!canDisposeManagedResources || disposed)
                {
                    return;
                }

                // Only the reference is dropped; no unsubscribe is issued, so subscriptions
                // already made remain with the subscriber.
                subscriber = null;
                disposed = true;
            }
            finally
            {
                // The base dispose runs even if the cleanup above throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }
    }
}
