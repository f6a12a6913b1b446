/*
 * Routes Dante audio by building a subscription from a source's transmit channel and handing it to
 * a destination's receive channel, or by handing that channel an empty subscription to clear it.
 * CheckAction turns the source into a host device name and channel name, and SearchDevice passes
 * that to SetSubscription. Both public methods log the outcome and return Pending once the request
 * is queued, without waiting for it to take effect.
 */
using System.Diagnostics;
using PRIRORA.DanteRouting;
using Subscription = SolteRen.Routing.Subscription;
using SubscriptionRequest = SolteRen.Routing.SubscriptionRequest;
using FacadeDevice = SolteRen.Routing.Device;
using FacadeChannel = SolteRen.Routing.Channel;
using TxChannel = PRIRORA.DanteDotNet.Routing.TxChannel;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;
using Result = PRIRORA.RoutingEngine.Result;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace PRIRORA.DanteRouting
{
  internal sealed class OptionsEventArgs
  {
    #region methods

    /// <summary>
    /// One shared instance with null device and channel names; AllocateTemplate sends it, and the
    /// trace reports this as clearing the subscription.
    /// </summary>
    private static readonly Subscription emptySub = new Subscription(null, null);

    public static readonly SeverityTraceSource traceSource = DanteRoutingTraceSource.Trace;

    public Result SearchDevice(IDanteAudioSource src, IDanteAudioDest dst)
    {
      // A null result means the source could not be turned into names, so Result.Source is
      // returned before the destination channel is touched.
      Subscription sub = CheckAction(src);
      if(sub == null)
      {
        return Result.Source;
      }
      else if(!dst.RxChannel.SetSubscription(new SubscriptionRequest(sub)))
      {
        traceSource.TraceEvent(TraceEventType.Error,
          0, "Failed to make subscription from {0} to {1}", src, dst);
        return Result.Fail;
      }
      else
      {
        traceSource.TraceEvent(TraceEventType.Information,
          0, "Queued work to make subscription from {0} to {1}", src, dst);
        return Result.Pending; // Fire and forget: do not block client.
      }
    }

    public Result AllocateTemplate(IDanteAudioDest source)
    {
      if(!source.RxChannel.SetSubscription(new SubscriptionRequest(emptySub)))
      {
        traceSource.TraceEvent(TraceEventType.Error,
          0, "Failed to clear subscription of {0}", source);
        return Result.Fail;
      }
      else
      {
        traceSource.TraceEvent(TraceEventType.Information,
          0, "Queued work to clear subscription of {0}", source);
        return Result.Pending; // Fire and forget: do not block client.
      }
    }

    private static Subscription CheckAction(IDanteAudioSource source)
    {
      TxChannel txChannel = source.TxChannel;
      // Without a host device there is no device name to subscribe to, so this is logged as an
      // error and stops here.
      RoutingDevice hostDevice = txChannel.HostDevice;
      if(hostDevice == null)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
        return null;
      }
      // The routing device is cast to the facade type to reach its provisional name; a null or
      // empty name gives a null subscription and only a warning.
      string hostDeviceName = ((FacadeDevice)hostDevice).Names.ProvisionalName;
      if(string.IsNullOrEmpty(hostDeviceName))
      {
        traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
        return null;
      }
      string srcChannelName = ((FacadeChannel)txChannel).Name;
      if(string.IsNullOrEmpty(srcChannelName))
      {
        traceSource.TraceEvent(TraceEventType.Warning,
          0, "Failed to obtain name of channel in {0}.", hostDeviceName);
        return null;
      }
      else
      {
        // For example, a host named "Stage" and a channel named "01" give Subscription("Stage",
        // "01").
        return new Subscription(hostDeviceName, srcChannelName);
      }
    }
    #endregion
  }
}
