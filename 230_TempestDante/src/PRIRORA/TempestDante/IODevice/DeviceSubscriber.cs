/*
 * Wraps a shared channel subscriber so that callers can subscribe and unsubscribe devices by name
 * for one fixed channel type. Subscribe and Unsubscribe each log the action, then pair the stored
 * channel type with the device name in a new request and forward it. Dispose drops the reference
 * to the channel subscriber and sets the disposed flag. After that, both public methods throw
 * ObjectDisposedException.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
  internal class DeviceSubscriber : DisposableObject
  {
    private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.DeviceSubscriber");
    private ChannelsSubscriber channelsSubscriber;
    private readonly ChannelType channelType;
    /// <summary>
    /// Volatile, so a Dispose on one thread is seen by ThrowIfDisposed running on another.
    /// </summary>
    private volatile bool disposed;

    public DeviceSubscriber(ChannelsSubscriber channelsSubscriber, ChannelType channelType)
    {
      this.channelsSubscriber = channelsSubscriber;
      this.channelType = channelType;
    }

    /// <summary>
    /// Builds a fresh request on each call, so a subscribe and the matching unsubscribe carry equal
    /// channel type and name without any request being kept here.
    /// </summary>
    private SubscriptionRequest CreateRequest(string deviceName)
    {
      return new SubscriptionRequest(this.channelType, deviceName);
    }

    public void Subscribe(string deviceName)
    {
      this.ThrowIfDisposed();
      DeviceSubscriber.trace.TraceEvent(TraceEventType.Information, 0, "Configuring {0} subscription for {1}.", new object[2]
      {
        (object) this.channelType,
        (object) deviceName
      });
      // Goes through the field, which Dispose sets to null, so ThrowIfDisposed must run first.
      this.channelsSubscriber.Subscribe(this.CreateRequest(deviceName));
    }

    public void Unsubscribe(string deviceName)
    {
      this.ThrowIfDisposed();
      DeviceSubscriber.trace.TraceEvent(TraceEventType.Information, 0, "Deconfiguring {0} subscription for {1}.", new object[2]
      {
        (object) this.channelType,
        (object) deviceName
      });
      this.channelsSubscriber.Unsubscribe(this.CreateRequest(deviceName));
    }

    /// <summary>
    /// The state is cleared only on an explicit dispose and only once; a second call or a finalizer
    /// call skips the body. The finally block still runs the base Dispose in every case, including
    /// the early return.
    /// </summary>
    protected override void Dispose(bool canDisposeManagedResources)
    {
      try
      {
        if (!canDisposeManagedResources || this.disposed)
          return;
        this.channelsSubscriber = (ChannelsSubscriber) null;
        this.disposed = true;
      }
      finally
      {
        base.Dispose(canDisposeManagedResources);
      }
    }

    [DebuggerStepThrough]
    private void ThrowIfDisposed()
    {
      if (this.disposed)
        throw new ObjectDisposedException(typeof (SafeDirectoryCatalog).ToString());
    }
  }
}
