using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using LiveAudioServer;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The Blacklight bridge VTL addresses the audio server exports for 037's bridge VTL route reporters: each
    /// Blacklight port of the DSP unit gets its share of the engine's remote MADI slots (16 remote connectors,
    /// 17 to 32, eight a port), addressed at the local host's Blacklight sub host.
    /// </summary>
    public class BlacklightBridgeVtlAddressesTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        [Fact]
        public void EachBlacklightPortHasItsEightRemoteMadiSlotsAtTheLocalHost()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = manager.LocalHostProvider;
            var host = new Host(new HostID(0x1351), "Console");
            manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = host });
            try
            {
                using (var container = new CompositionContainer(new TypeCatalog(typeof(ContextResolverMethodTree))))
                {
                    var addresses = container.GetExportedValue<IProvidesBlacklightBridgeVtlAddresses>();
                    ushort blacklight = (ushort)SubHostID.Blacklight;

                    Assert.True(addresses[0].SetEquals(Enumerable.Range(17, 8).Select(slot => new Address(host.Address.HostID, blacklight, (ushort)slot))));
                    Assert.True(addresses[1].SetEquals(Enumerable.Range(25, 8).Select(slot => new Address(host.Address.HostID, blacklight, (ushort)slot))));
                }
            }
            finally
            {
                typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, formerProvider);
            }
        }
    }
}
