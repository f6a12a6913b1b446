/*
 * Builds streaming nodes for Dante device drivers and registers them with the router's route
 * streamer. Each node comes from the imported factory for the device's host. It gets the driver's
 * static audio streams if there are any, and is then registered. Rebuilding first deregisters the
 * node keyed by the host ID. MEF shares one instance, and the constructor also publishes it
 * through a static Instance property for callers outside composition.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing.Construction
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class StreamingNodeBuilder
    {
        readonly DynamicStreamingNode.Factory nodeFactory;

        readonly StaticAudioStreamsProvider staticStreamProviders;

        static StreamingNodeBuilder instance;

        [ImportingConstructor]
        StreamingNodeBuilder(DynamicStreamingNode.Factory nodeFactory, StaticAudioStreamsProvider staticStreamProviders)
        {
            this.nodeFactory = nodeFactory;
            this.staticStreamProviders = staticStreamProviders;

            // This is assigned on every construction, so the most recently composed builder wins,
            // and it stays null until MEF has created one.
            Instance = this;
        }

        public static StreamingNodeBuilder Instance
        {
            get => instance;
            private set => instance = value;
        }

        public bool RebuildStreamingNode(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(!(danteDeviceDriver is null), "danteDeviceDriver is null");

            var domain = danteDeviceDriver.NetHost;
            if (domain is null) { throw new ArgumentException("Device has no host domain", nameof(danteDeviceDriver)); }

            // The && short-circuits: when deregistration returns false, no new node is registered
            // and false is returned.
            return Router.Instance.RouteStreamer.DeregisterStreamingNode(domain.Address.HostID) && RegisterStreamingNodeAgainstDevice(danteDeviceDriver);
        }

        public bool RegisterStreamingNodeAgainstDevice(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(!(danteDeviceDriver is null), "danteDeviceDriver is null");

            return Router.Instance.RouteStreamer.RegisterStreamingNode(BuildStreamingNode(danteDeviceDriver));
        }

        public DynamicStreamingNode CreateDynamicStreamingNode(Host host)
        {
            return nodeFactory.BuildNode(host);
        }

        StreamingNode BuildStreamingNode(DanteDeviceDriver danteDeviceDriver)
        {
            var node = CreateDynamicStreamingNode(danteDeviceDriver.NetHost);
            // The streams come from the imported StaticAudioStreamsProvider, keyed by this device
            // driver.
            var streams = staticStreamProviders.GetStaticAudioStreams(danteDeviceDriver);
            // An empty array leaves the node with no static streams added.
            if (streams.Length != 0)
            {
                node.AddStaticStreams(streams);
            }

            return node;
        }
    }
}
