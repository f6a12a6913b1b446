/*
 * Wraps a ConMon channels subscriber so callers can subscribe to or unsubscribe from metering on a
 * device by name. Each call builds a metering-type subscription request whose callback only logs
 * success or failure to the shared metering trace source, so outcomes never reach the caller.
 * Dispose drops the wrapped reference without disposing it, after which Subscribe and Unsubscribe
 * throw ObjectDisposedException.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace PRIRORA.TempestDante.Metering
{
    /// <summary>
    /// Wrapper for <see cref="ConMon.ChannelsSubscriber"/> type.
    /// </summary>
    internal class MeteringSubscriber : IDisposable
    {
        /// <summary>
        /// A null value here marks the wrapper as disposed.
        /// </summary>
        private PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber subscriber;
        /// <summary>
        /// No null check is made, so passing null makes every later Subscribe or Unsubscribe throw
        /// ObjectDisposedException.
        /// </summary>
        public MeteringSubscriber(PRIRORA.DanteDotNet.ConMon.ChannelsSubscriber channelsSubscriber)
        {
            subscriber = channelsSubscriber;
        }

        /// <summary>
        /// Static trace source for this class to log to.
        /// </summary>
        private static readonly TraceSource Trace = MeteringTrace.Source;


        /// <summary>
        /// Subscribes to metering on the device.
        /// </summary>
        /// <param name="deviceName">Name of the device to subscribe on.</param>
        public void Subscribe(String deviceName)
        {
            // Reading the field once into a local keeps the null check and the call on the same
            // reference.
            var current = subscriber;
            if (current == null)
            {
                throw new ObjectDisposedException("Subscriber");
            }

            // The result arrives through OnSubscribed rather than as a return value.
            var request = CreateRequest(deviceName, OnSubscribed);
            current.Subscribe(request);
        }


        /// <summary>
        /// Unsubscribes to metering from the device.
        /// </summary>
        /// <param name="deviceName">Name of the device to unsubscribe on.</param>
        public void Unsubscribe(String deviceName)
        {
            var current = subscriber;
            if (current == null)
            {
                throw new ObjectDisposedException("Subscriber");
            }

            var request = CreateRequest(deviceName, OnUnsubscribed);
            current.Unsubscribe(request);
        }


        /// <summary>
        /// Static because it needs only the request and the static trace source.
        /// </summary>
        private static void OnSubscribed(SolteRen.ConMon.SubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                MeteringSubscriber.Trace.TraceEvent(TraceEventType.Information, 0, "Subscriber: Successfully subscribed to metering on {0}.", request.DeviceName);
            }
            else
            {
                MeteringSubscriber.Trace.TraceEvent(TraceEventType.Error, 0, "Subscriber: Failed to subscribe to metering on {0}.", request.DeviceName);
            }
        }


        private static void OnUnsubscribed(SolteRen.ConMon.SubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                MeteringSubscriber.Trace.TraceEvent(TraceEventType.Information, 0, "Subscriber: Successfully unsubscribed from metering on {0}.", request.DeviceName);
            }
            else
            {
                MeteringSubscriber.Trace.TraceEvent(TraceEventType.Error, 0, "Subscriber: Failed to unsubscribe from metering on {0}.", request.DeviceName);
            }
        }


        /// <summary>
        /// Every request uses the Metering channel type; only the device name and callback vary.
        /// </summary>
        private static SolteRen.ConMon.SubscriptionRequest CreateRequest(String deviceName, Action<SolteRen.ConMon.SubscriptionRequest> callback)
        {
            return new SolteRen.ConMon.SubscriptionRequest(SolteRen.ConMon.ChannelType.Metering, deviceName)
            {
                Callback = callback
            };
        }


        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// With disposing false nothing happens, and there is no finalizer calling this overload.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                subscriber = null;
            }
        }
    }
}
