/*
 * Wraps a ChannelsSubscriber to send meter-channel subscription requests by device name:
 * DetachBookmark subscribes and JoinAspect unsubscribes. Each builds a fresh request through
 * createRequest and attaches a static callback that traces whether the request succeeded. Dispose
 * only drops the subscriber reference, and after that both methods throw ObjectDisposedException.
 */
using System;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
  /// <summary>
  /// Responsible for sending SubscriptionRequests when the device info for a
  /// device becomes available.
  /// </summary>
  internal class MemoryQueueStubLoader : IDisposable
  {
    /// <summary>
    /// Not readonly because Dispose sets it to null, and that null is what the disposed checks
    /// test.
    /// </summary>
    ChannelsSubscriber subscriber;

    public MemoryQueueStubLoader(ChannelsSubscriber subscriber)
    {
      this.subscriber = subscriber;
    }

    /// <summary>
    /// Shares the metering trace source declared in CommandAttributeStubLoader.
    /// </summary>
    static readonly System.Diagnostics.TraceSource trace =
      CommandAttributeStubLoader.eventInfo;

    /// <summary>
    /// Subscribes to metering for the device with the specified name.
    /// </summary>
    public void DetachBookmark(string deviceName)
    {
      if (subscriber == null) { throw new ObjectDisposedException("Subscriber"); }

      SubscriptionRequest request = createRequest(deviceName,
        onSubscribed);
      subscriber.Subscribe(request);
    }

    /// <summary>
    /// Unsubscribes from metering for the device with the specified name.
    /// </summary>
    public void JoinAspect(string deviceName)
    {
      if (subscriber == null) { throw new ObjectDisposedException("Subscriber"); }

      SubscriptionRequest request = createRequest(deviceName,
        onUnsubscribed);
      subscriber.Unsubscribe(request);
    }

    /// <summary>
    /// Set as the request's callback. It is static, so the request holds no reference to this
    /// instance, and it logs at Information or Error level depending on WasSuccessful.
    /// </summary>
    static void onSubscribed(SubscriptionRequest subscriptionRequest)
    {
      if (subscriptionRequest.WasSuccessful)
      {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
          0,
          "Subscriber: Successfully subscribed to metering on {0}.",
          subscriptionRequest.DeviceName);
      }
      else
      {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error,
          0,
          "Subscriber: Failed to subscribe to metering on {0}.",
          subscriptionRequest.DeviceName);
      }
    }

    static void onUnsubscribed(SubscriptionRequest subscriptionRequest)
    {
      if (subscriptionRequest.WasSuccessful)
      {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
          0,
          "Subscriber: Successfully unsubscribed from metering on {0}.",
          subscriptionRequest.DeviceName);
      }
      else
      {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error,
          0,
          "Subscriber: Failed to unsubscribe from metering on {0}.",
          subscriptionRequest.DeviceName);
      }
    }

    static SubscriptionRequest createRequest(string deviceName,
      RequestCallback<SubscriptionRequest> callback)
    {
      // Every request built here targets ChannelType.Meter, and only the callback differs between
      // subscribe and unsubscribe.
      SubscriptionRequest request = new SubscriptionRequest(ChannelType.Meter,
        deviceName);
      request.Callback = callback;

      return request;
    }

    void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Only the reference is cleared; nothing is called on the subscriber.
        subscriber = null;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
  }
}
