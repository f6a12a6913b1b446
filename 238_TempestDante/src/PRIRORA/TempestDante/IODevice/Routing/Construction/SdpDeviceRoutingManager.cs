/*
 * Hooks an SDP device into the routing engine and keeps a per-component registry in step with the
 * device's network status. IntegrateIntoRouting builds a Dante terminal from the host ID and
 * registers it with the dynamic ports registry and the audio streamer. It then creates a dynamic
 * streaming node, attaches one audio origin stream per nested component and registers the node
 * with the router. UpdateRoutingData adds or removes the same component addresses in
 * Rensavia67IORegistry depending on the status passed in.
 */
using ComponentModel = System.ComponentModel;
using Composition = System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing.Construction
{
  [ComponentModel.Composition.PartCreationPolicy(ComponentModel.Composition.CreationPolicy.Shared)]
  [ComponentModel.Composition.Export(typeof(IIntegratesSdpDevicesIntoRouting))]
  public sealed class SdpDeviceRoutingManager : IIntegratesSdpDevicesIntoRouting
  {
    [Composition.Import] private StreamingNodeBuilder m_streamingNodeBuilder;
    [Composition.Import] private SignalTypeStreamerRegistry m_signalTypeStreamerRegistry;
    [Composition.Import] private DanteAudioSignalStreamer m_danteAudioSignalStreamer;

    /// <summary>
    /// The constructor is private, so instances come only from composition; because the part is
    /// shared, the ToolbarTreeViewOptions query filter is registered once.
    /// </summary>
    private SdpDeviceRoutingManager()
    {
      QueryFilters.RegisterQueryFilter(new global::TempestDante.IODevice.Routing.ToolbarTreeViewOptions());
    }

    public void IntegrateIntoRouting(SdpDevice sdpDevice)
    {
      PriroraAssert.Assert(StreamingNodeBuilder.Instance != null, "Composition hasn't created the StreamingNodeBuilder yet.");
      PriroraAssert.Assert(SignalTypeStreamerRegistry.Instance != null, "Composition hasn't created the SignalTypeStreamerRegistry yet.");
      PriroraAssert.Assert(DanteAudioSignalStreamer.Instance != null, "Composition hasn't created the DanteAudioSignalStreamer yet.");
      PriroraAssert.Assert(DanteCommunicationsProtocol.Instance != null, "DanteCommunicationsProtocol is null.");

      // The terminal is registered with the protocol and the streamer before the node and its
      // streams refer to it.
      var danteTerminal = sdpDevice.Host.Address.HostID.BuildDanteTerminal();

      CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(danteTerminal, DanteCommunicationsProtocol.Instance);
      m_signalTypeStreamerRegistry.AssociateStreamerWithTerminal(danteTerminal, m_danteAudioSignalStreamer);

      var node = m_streamingNodeBuilder.CreateDynamicStreamingNode(sdpDevice.Host);

      // Each nested component becomes one channel numbered from 1 in enumeration order, so three
      // components give channels 1, 2 and 3. Every stream is on danteTerminal and carries audio
      // from the local node.
      Stream[] streams = sdpDevice.Host.GetNestedDomains().OfType<Component>()
        .Select(component => component.Address).ToArray()
        .Select((id, index) => new TerminalSpecifier(danteTerminal,
                                                     (short) (index + 1),
                                                     DanteCommunicationsProtocol.Instance,
                                                     id))
        .Select(terminalSpecifier => (Stream) new OriginStream(NetManager.Instance.LocalId, Signals.Audio, terminalSpecifier)).ToArray();

      // A host with no nested components gets a node with no static streams, and that node is
      // still registered below.
      if (streams.Length != 0)
      {
        node.AddStaticStreams(streams);
      }

      Router.Instance.RouteStreamer.RegisterStreamingNode(node);
    }

    public void UpdateRoutingData(SdpDevice sdpDevice, NodeNetworkStatus nodeNetworkStatus)
    {
      // Disconnected registers each component address against this device, Connected deregisters
      // them, and any other status changes nothing.
      if (nodeNetworkStatus == NodeNetworkStatus.Disconnected)
      {
        sdpDevice.Host.GetNestedDomains().OfType<Component>().Select(component => component.Address)
          .ForEach(id => Rensavia67IORegistry.Register(id, sdpDevice));
      }
      else if (nodeNetworkStatus == NodeNetworkStatus.Connected)
      {
        sdpDevice.Host.GetNestedDomains().OfType<Component>().Select(component => component.Address)
          .ForEach(Rensavia67IORegistry.Deregister);
      }
    }
  }
}
