/*
 * Wraps a ChannelsSubscriber so that subscriptions of one fixed ChannelType can be turned on or
 * off for named devices, with each change logged to a shared trace source. Each call builds a new
 * SubscriptionRequest from the stored channel type and the given device name and passes it to the
 * subscriber. After disposal the subscriber reference is dropped, and both methods throw
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using SolteRen.ConMon;

namespace PRIRORA.TempestDante.IODevice
{
    class AspectTokenConditionInfo : EphemeralObject
    {

        /// <summary>
        /// Locally caches the supplied <see cref="ChannelsSubscriber"/> instance.
        /// </summary>
        ChannelsSubscriber subscriber;
        
        
        
        /// <summary>
        /// Fixed for the object's lifetime; every request it builds uses this type.
        /// </summary>
        readonly ChannelType channelType;


        /// <summary>
        /// Volatile so that a disposal done on one thread is seen by ThrowIfDisposed on others.
        /// </summary>
        volatile bool disposed;


        public AspectTokenConditionInfo(ChannelsSubscriber channelsSubscriber, ChannelType type)
        {
            subscriber = channelsSubscriber;
            channelType = type;
        }

        static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.DeviceSubscriber");

        SubscriptionRequest CreateRequest(string deviceName) { return new SubscriptionRequest(channelType, deviceName); }

        public void DisableQueueAndDisconnectNetwork(string deviceName)
        {
            ThrowIfDisposed();

            trace.TraceEvent(TraceEventType.Information, 0, "Configuring {0} subscription for {1}.", channelType, deviceName);

            subscriber.Subscribe(CreateRequest(deviceName));

        }

        public void CleanAssistantAndDisconnectNetwork(string deviceName)
        {
            ThrowIfDisposed();

            trace.TraceEvent(TraceEventType.Information, 0, "Deconfiguring {0} subscription for {1}.", channelType, deviceName);

            subscriber.Unsubscribe(CreateRequest(deviceName));
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the first explicit dispose clears state; the finalizer path (disposing
                // false) and repeat calls go straight to the base.
                if (!disposing || disposed) return;

                subscriber = null;
                disposed = true;

            }
            finally
            {
                // In the finally block, so the base is disposed even when the early return is
                // taken.
                base.Dispose(disposing);

            }
        }

        [DebuggerStepThrough]
        void ThrowIfDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(typeof(SafeDirectoryCatalog).ToString());
        }
    }
}
