/*
 * Answers a device-name input by finding an open routing device whose provisional name matches,
 * collecting the subscription name of each of its receive channels (an empty string when a channel
 * has none), putting the device name first and sending that list to the displays. Input that is
 * not a string list, has a null or empty first entry, or matches no device sends nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using DanteAPI = PRIRORA.DanteDotNet.DanteAPI;
using SolteRen;
using Device = SolteRen.Routing.Device;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;
using RxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;

namespace PRIRORA.TempestDante
{
  /// <summary>
  /// Channel Subscriptions Function.
  /// User Function must be configured thus:
  /// INPUT 1 = Device Name String
  /// </summary>
  internal class DriveProviderEditorSerializer : AssignerFunction
  {
    public DriveProviderEditorSerializer()
      : base("DanteSubscriptionsFunction", AssignerRegularity.Full, 0, 0, DisplayAs.TextList, null, InputValidity.StringList, OutputValidity.StringList, DisplayUnits.Default, LedColourType.DisplayAll, true)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
      if (!(e is StringListValueEventArgs stringValue))
      {
        return;
      }

      var deviceName = stringValue.StringListValue.FirstOrDefault();

      if (string.IsNullOrEmpty(deviceName))
      {
        return;
      }

      // Matching is exact and case-sensitive; if several devices share the name, the first one
      // returned is used.
      var device = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(x => x.Names.ProvisionalName == deviceName);
      if (device == null)
      {
        return;
      }

      // Receive Subscriptions
      List<string> listToSet = device.DeviceRxChannels.AllChannels
        .Select(x => x.SubscriptionName ?? string.Empty)
        .ToList();

      if (listToSet == null)
      {
        return;
      }

      // For device "A" with channels subscribed to "X" and to nothing, displays receive ["A", "X",
      // ""].
      listToSet.Insert(0, deviceName);

      this.SendToDisplays(new StringListValueEventArgs(listToSet));
    }
  }
}
