/*
 * Wraps an injected ChannelsSubscriber to send metering-channel subscribe and unsubscribe requests
 * for a device by name. The completion callbacks only trace whether the request succeeded. Each
 * call builds a fresh request, and once Dispose drops the reference both calls throw
 * ObjectDisposedException. Dispose does not dispose the ChannelsSubscriber itself.
 */
using System;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.Metering
{
    internal class Subscriber : IDisposable
    {
        public Subscriber(ChannelsSubscriber channelsSubscriber)
        {
            subscriber = channelsSubscriber;
        } // Dependency injection

        private ChannelsSubscriber subscriber;

        private static readonly TraceSource tracer = Tracer.Source;

        public void Subscribe(string deviceName)
        {
            // Copying the field into a local means the null check and the call use the same
            // reference, even if Dispose runs on another thread in between.
            ChannelsSubscriber current = subscriber;
            if (current == null)
            {
                throw new ObjectDisposedException("Subscriber");
            }
            SubscriptionRequest request = CreateRequest(deviceName, OnSubscribed);
            current.Subscribe(request);
        }

        /// <summary>
        /// Because this is static, the request's delegate holds no reference to this instance. It
        /// receives the completed request and reports its DeviceName.
        /// </summary>
        private static void OnSubscribed(SubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                tracer.TraceEvent(TraceEventType.Information, 0, "Subscriber: Successfully subscribed to metering on {0}.", request.DeviceName);
            }
            else
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Subscriber: Failed to subscribe to metering on {0}.", request.DeviceName);
            }
        }

        public void Unsubscribe(string deviceName)
        {
            ChannelsSubscriber current = subscriber;
            if (current == null)
            {
                throw new ObjectDisposedException("Subscriber");
            }
            SubscriptionRequest request = CreateRequest(deviceName, OnUnsubscribed);
            current.Unsubscribe(request);
        }

        private static void OnUnsubscribed(SubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                tracer.TraceEvent(TraceEventType.Information, 0, "Subscriber: Successfully unsubscribed from metering on {0}.", request.DeviceName);
            }
            else
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "Subscriber: Failed to unsubscribe from metering on {0}.", request.DeviceName);
            }
        }
        
        /// <summary>
        /// Both directions share this builder and differ only in the callback, so each request
        /// targets the Metering channel type.
        /// </summary>
        private static SubscriptionRequest CreateRequest(string deviceName, Action<SubscriptionRequest> callback)
        {
            return new SubscriptionRequest(ChannelType.Metering, deviceName)
            {
                Callback = callback
            };
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only clears the reference, so nothing is released and calling Dispose again does no
        /// harm.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                subscriber = null;
            }
        }
    }
}
