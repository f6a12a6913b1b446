using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.BlacklightBridge
{
    [Collection("Console")]
    public class BlacklightBridgeConfigurationTests
    {
        internal sealed class TieLineCount : IProvidesBlacklightBridgeVirtualTieLineCount
        {
            private ushort count;

            public TieLineCount(int port, ushort count)
            {
                BlacklightPortNumber = port;
                this.count = count;
            }

            public int BlacklightPortNumber { get; }

            public ushort Count
            {
                get { return count; }
                set
                {
                    count = value;
                    CountChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public event EventHandler CountChanged;
        }

        /// <summary>The virtual tie line counts of the bridge ports, which the audio server program exports.</summary>
        [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
        internal sealed class TieLineCounts : IProvidesBlacklightBridgeVirtualTieLineCountManager
        {
            public static readonly Dictionary<Tuple<int, SignalFlows>, TieLineCount> Counts = new Dictionary<Tuple<int, SignalFlows>, TieLineCount>();

            public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
            {
                var key = Tuple.Create(portNumber, signalFlows);
                if (!Counts.ContainsKey(key))
                    Counts[key] = new TieLineCount(portNumber, (ushort)(signalFlows == SignalFlows.Transmit ? 16 : 64));
                return Counts[key];
            }
        }

        /// <summary>
        /// The configuration manager, composed as the program composes it, gives each Blacklight port's
        /// bridge the port's device name and the channels its virtual tie lines leave to dual-domain
        /// routing, at the top of the 256 (the input range from the transmitting tie lines); a tie line
        /// count change gives the port a new configuration and is announced.
        /// </summary>
        [Fact]
        public void EachPortsBridgeIsConfiguredFromItsTieLineCounts()
        {
            var manager = BridgeParts.Container.Value.GetExportedValue<BlacklightBridgeConfigurationManager>();
            var changes = 0;
            manager.ConfigurationChanged += (sender, e) => changes++;

            var device = manager.GetConfigurationAtTdmPortNumber(1);
            Assert.Equal("TALBEREN BRIDGE 1", device.DeviceName);
            Assert.Equal(240, device.DualDomainChannelsInputConfiguration.ChannelCount);
            Assert.Equal(16, device.DualDomainChannelsInputConfiguration.StartingChannelOffset);
            Assert.Equal(192, device.DualDomainChannelsOutputConfiguration.ChannelCount);
            Assert.Same(device, manager.GetConfigurationOfDevice("TALBEREN BRIDGE 1"));

            TieLineCounts.Counts[Tuple.Create(1, SignalFlows.Transmit)].Count = 256;

            Assert.Equal(1, changes);
            device = manager.GetConfigurationAtTdmPortNumber(1);
            Assert.Equal(0, device.DualDomainChannelsInputConfiguration.ChannelCount);
            Assert.Equal(0, device.DualDomainChannelsInputConfiguration.StartingChannelOffset);
        }
    }
}
