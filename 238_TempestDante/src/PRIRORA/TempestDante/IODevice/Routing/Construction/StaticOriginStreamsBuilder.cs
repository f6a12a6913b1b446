/*
 * Builds static origin streams for a Dante device from its channel drivers. Channels are numbered
 * consecutively after the device's transmit-channel starting offset, and each stream is tagged
 * with the local node ID.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing.Construction
{
  public static class StaticOriginStreamsBuilder
  {
    public static Stream[] BuildOriginStreamsForChannelRange(DanteDeviceDriver danteDeviceDriver,
      System.Collections.Generic.IEnumerable<DanteDeviceIO> channelDrivers, Signals streamedSignals)
    {
      PriroraAssert.Assert(danteDeviceDriver != null, "BuildOriginStreamsForChannelRange: danteDeviceDriver is null");
      PriroraAssert.Assert(channelDrivers != null, "BuildOriginStreamsForChannelRange: channelDrivers is null");

      var startingOffset = danteDeviceDriver.DanteChannelRanges.TxChannels.StartingOffset;
      var danteTerminal = danteDeviceDriver.NetHost.Address.HostID.BuildDanteTerminal();

      // Components are flattened across all drivers in order, so numbering continues from one
      // driver to the next. With an offset of 8 and two drivers of two components each, the
      // channels are 9, 10, 11 and 12.
      return channelDrivers.SelectMany(channelDriver => channelDriver.NetComponents)
        .Select(component => component.Address)
        .Select((id, index) => new TerminalSpecifier(danteTerminal, (short) (startingOffset + index + 1), DanteCommunicationsProtocol.Instance, id))
        .Select(terminalSpecifier => (Stream) new OriginStream(NetManager.Instance.LocalId, streamedSignals, terminalSpecifier)).ToArray();
    }
  }
}
