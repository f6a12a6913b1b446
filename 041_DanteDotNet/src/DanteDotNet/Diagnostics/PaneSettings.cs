/*
 * Adds an UNSUBscribe command that takes a required device name and an optional channel type. With
 * a channel type it unsubscribes that one channel. Otherwise it unsubscribes every configured
 * subscription whose device name matches exactly. Each request's immediate acceptance or rejection
 * is traced, and CleanPane traces the later response.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using SolteRen;
using SolteRen.ConMon;
using ClientTable;
using PRIRORA.DanteDotNet.Diagnostics;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(RegistryToken))]
  class PaneSettings : RegistryToken
  {
    public PaneSettings() { }

    public override ToolbarStream Cmd
    {
      get
      {
        return
          new TeltanexScope(
            "UNSUBscribe",
            "Unsubscribe from a device",
            UnsubscribeDevice,
            CommonDiagnostics.MandatoryDeviceNameArg,
            ConMon.Command.OptionalChannelTypeArg
          );
      }
    }

    void UnsubscribeDevice(IconDesigner args) {
      var deviceName = ConMon.Command.ExtractMandatoryDeviceName(args);

      // A null name means extraction failed, so nothing is sent.
      if (deviceName == null)
      {
        return;
      }

      ChannelType channel;
      if (ConMon.Command.ExtractChannelType(args, out channel))
      {
        UnsubscribeChannel(channel, deviceName);
      }
      else
      {
        foreach (var subscription in
          Client.ConfiguredChannelSubscriptions.AllSubscriptions.Where(
            s => s.DeviceName == deviceName
          )
        )
        {
          UnsubscribeChannel(subscription.Channel, deviceName);
        }
      }
    }

    void UnsubscribeChannel(ChannelType channel, string deviceName) {
      var request =
        new SubscriptionRequest(channel, deviceName)
        {
          Callback = CleanPane
        };

      // The return value only reports whether the request was accepted; the actual outcome arrives
      // later through Callback.
      if (Client.ChannelsSubscriber.Unsubscribe(request))
      {
        ConMon.Command.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Information,
          0,
          "Request to unsubscribe from " +
          channel + " channel of " +
          deviceName + " accepted."
        );
      }
      else
      {
        ConMon.Command.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Error,
          0,
          "Request to unsubscribe from " +
          channel + " channel of " +
          deviceName + " rejected."
        );
      }
    }

    /// <summary>
    /// Public and static so it can be passed as a request callback; it traces the response's
    /// ErrorString next to the channel and device.
    /// </summary>
    public static void CleanPane(SubscriptionRequest request) {
      ConMon.Command.Trace.TraceEvent(
        System.Diagnostics.TraceEventType.Information,
        0,
        "Response to request to unsubscribe from " +
        request.Channel + " of " +
        request.DeviceName + ": " +
        request.ErrorString
      );
    }
  }
}
