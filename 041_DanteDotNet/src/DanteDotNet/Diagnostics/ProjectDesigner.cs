/*
 * Provides shared helpers for routing console commands. They select a range of a device's channels
 * from start-index and count arguments, clear the subscriptions on RX channels, and subscribe RX
 * channels to TX channels pairwise. Every subscription is sent as a request whose callback prints
 * an error if the request fails. Failures are reported through that callback, not returned to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal abstract class ProjectDesigner: Command
  {
    protected ProjectDesigner()
    {
    }

    /// <summary>
    /// A subscription whose device and channel names are both null. RegisterEmulator sends it to
    /// each RX channel to unsubscribe it.
    /// </summary>
    protected static readonly Subscription fontEnabled = new Subscription(null, null);

    /// <summary>
    /// A missing start index means 0. When the range cannot be met, a message is printed and null
    /// is returned. For example, with 8 channels, start 6 and count 4, Take yields only 2 channels,
    /// so the result is null.
    /// </summary>
    protected static TChannel[] SortStore<TChannel>(UserArgumentValues args,
      DeviceChannels<TChannel> deviceChannels,
      string startIndexArgument,
      string countArgument)
      where TChannel: Channel
    {
      uint startIndex;
      if (!args.GetUInt32ValueForArgument(startIndexArgument, out startIndex))
        startIndex = 0;
      var allChannels = deviceChannels.AllChannels;
      // A start index equal to the channel count also fails, so starting at 8 with 8 channels
      // returns null even without a count.
      if (allChannels.Length <= startIndex)
      {
        Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, startIndex);
        return null;
      }
      IEnumerable<TChannel> channels = allChannels.Skip((int) startIndex);
      uint count;
      if (args.GetUInt32ValueForArgument(countArgument, out count))
      {
        var range = channels.Take((int) count).ToArray();
        if (range.Length != count)
        {
          Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", allChannels.Length,
            startIndex, count);
          return null;
        }
        channels = range;
      }

      // Without a count, every channel from the start index to the end is returned.
      return channels.ToArray();
    }

    protected static void RegisterEmulator(RxChannel[] rxChannels)
    {
      // Host devices are de-duplicated, and channels with no host device are left out of the
      // printed names. Every channel is still unsubscribed.
      var deviceNames = rxChannels.Select(rxChannel => rxChannel.HostDevice).WhereNotNull().Distinct().Select(device => device.Names.ProvisionalName).AsString(false, true, " ");
      Console.WriteLine("Unsubscribing {0} channels at {1}.", rxChannels.Length, deviceNames);
      foreach (var rxChannel in rxChannels)
        rxChannel.SetSubscription(CreateRequest(fontEnabled));
    }

    protected static void PrintPane(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeatTxChannels = false)
    {
      if (txChannels.Length == rxChannels.Length)
      {
        SubscribeOneToOne(rxChannels, txChannels);
        return;
      }
      // A repeated TX sequence is used only when the lengths differ and at least one TX channel
      // exists, which avoids dividing by zero below.
      if (repeatTxChannels && txChannels.Length > 0)
      {
        // Makes enough copies to cover every RX channel. With 5 RX and 2 TX channels, 5/2+1 gives
        // 3 copies, so the sequence is T0 T1 T0 T1 T0 T1 and Zip uses its first 5 entries.
        var repeatCount = rxChannels.Length/txChannels.Length + 1;
        var repeatedTxChannels = Enumerable.Repeat(txChannels, repeatCount).SelectMany(sequence => sequence);
        SubscribeOneToOne(rxChannels, repeatedTxChannels);
      }
      else
        Console.WriteLine(
          "FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.",
          rxChannels.Length, txChannels.Length);
    }

    private static void SubscribeOneToOne(RxChannel[] rxChannels,
      IEnumerable<TxChannel> txChannels)
    {
      Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", rxChannels.Length);
      // Zip stops at the shorter sequence, and requests are built lazily, so unused TX entries
      // never become requests. A TX channel with no host device throws partway through, after the
      // earlier pairs have already been sent.
      foreach (var pair in rxChannels.Zip(txChannels.Select(CreateRequest), (rxChannel, subscriptionRequest) => new
      {
        rxChannel,
        subscriptionRequest
      }))
        pair.rxChannel.SetSubscription(pair.subscriptionRequest);
    }

    private static SubscriptionRequest CreateRequest(Subscription subscription)
    {
      return new SubscriptionRequest(subscription) {Callback = HandleSubscriptionResult};
    }

    private static SubscriptionRequest CreateRequest(TxChannel txChannel)
    {
      return CreateRequest(SearchStream(txChannel));
    }

    private static Subscription SearchStream(TxChannel txChannel)
    {
      var hostDevice = txChannel.HostDevice;
      // Without a host device there is no device name to subscribe to, so the request cannot be
      // built.
      if (hostDevice == null)
        throw new ArgumentException("Provided TX channel has no host device", "txChannel");
      return new Subscription(hostDevice.Names.ProvisionalName, txChannel.Name);
    }

    /// <summary>
    /// A successful request prints nothing; only failures are reported.
    /// </summary>
    private static void HandleSubscriptionResult(SubscriptionRequest request)
    {
      if (!request.WasSuccessful)
        Console.WriteLine("Error configuring subscription: {0}.", request.ErrorString);
    }
  }
}
