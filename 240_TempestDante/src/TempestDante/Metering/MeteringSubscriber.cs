/*
 * Wraps a ChannelsSubscriber to send metering subscribe and unsubscribe requests for a named
 * device and to log how each one ends. Every call builds a fresh transmit-channel
 * SubscriptionRequest carrying a static callback, which writes success or failure to the metering
 * trace source. Dispose only drops the reference to the wrapped subscriber, after which Subscribe
 * and Unsubscribe throw ObjectDisposedException.
 */
using System;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using SolteRen.ConMon;
using System.Diagnostics;

using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    internal class MeteringSubscriber : IDisposable
    {
        /// <summary>
        /// Passing null makes every later Subscribe and Unsubscribe throw ObjectDisposedException,
        /// just as after Dispose.
        /// </summary>
        public MeteringSubscriber(ChannelsSubscriber subscriber)
        {
            this.subscriber = subscriber;
        }

        static readonly TraceSource Trace = MeteringTrace.Source;

        ChannelsSubscriber subscriber;

        #region Subscriber helpers.

        public void Subscribe(string deviceName)
        {
            // The field is read once into a local, so the null check and the call use the same
            // reference even if Dispose clears the field in between.
            ChannelsSubscriber channelsSubscriber = (this.subscriber);
            if (channelsSubscriber == null)
            {
                throw new ObjectDisposedException("Subscriber");
            }

            SubscriptionRequest request = CreateRequest(
                deviceName, OnSubscribed);
            channelsSubscriber.Subscribe(request);
        }

        public void Unsubscribe(string deviceName)
        {
            ChannelsSubscriber channelsSubscriber = (this.subscriber);
            if (channelsSubscriber == null)
            {
                throw new ObjectDisposedException("Subscriber");
            }

            SubscriptionRequest request = CreateRequest(
                deviceName, OnUnsubscribed);
            channelsSubscriber.Unsubscribe(request);
        }

        /// <summary>
        /// The callbacks are static and read only the request, so they do not depend on this
        /// instance still holding its subscriber when the request completes.
        /// </summary>
        static void OnSubscribed(SubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "Subscriber: Successfully subscribed to metering on {0}.",
                    request.DeviceName);
                return;
            }

            Trace.TraceEvent(TraceEventType.Error, 0,
                "Subscriber: Failed to subscribe to metering on {0}.",
                request.DeviceName);
        }

        static void OnUnsubscribed(SubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "Subscriber: Successfully unsubscribed from metering on {0}.",
                    request.DeviceName);
                return;
            }

            Trace.TraceEvent(TraceEventType.Error, 0,
                "Subscriber: Failed to unsubscribe from metering on {0}.",
                request.DeviceName);
        }

        /// <summary>
        /// Subscribe and unsubscribe requests differ only in their callback; both use
        /// ChannelType.Transmit.
        /// </summary>
        static SubscriptionRequest CreateRequest(
            string deviceName,
            RequestCallback<SubscriptionRequest> callback)
        {
            SubscriptionRequest request = new SubscriptionRequest(ChannelType.Transmit, deviceName);

            request.Callback = callback;

            return request;
        }
        #endregion

        #region IDisposable implementation.

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing false nothing happens; calling Dispose again just sets the field to null
        /// again.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Dispose of any managed/unmanaged resources here
            subscriber = null;
        }

        #endregion
    }
}
