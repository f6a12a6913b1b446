using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The domain display-name query service as a client asks it for the names on the level of an
    /// address: the host "NamesRack" has a slot whose I/Os stand in a row, the first with two inputs
    /// and the second with one, and the names are asked at the first I/O's second input.
    /// </summary>
    [Collection("Routing engine")]
    public class DomainDisplayNameQueryServiceTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        [Fact]
        public void ASiblingWithoutTheAddressedDomainLeavesTheOtherNames()
        {
            var rack = new Host(new HostID(0x1835), "NamesRack");
            var local = new SubHost(rack, 1, "Local");
            var slot = new Slot(local, 1, "1", Arrangement.Contiguous);
            var first = new Io(slot, 1, IoStyle.Source, "A", Signals.Audio, 1);
            var second = new Io(slot, 2, IoStyle.Source, "B", Signals.Audio, 1);
            var domains = new Domain[]
            {
                rack, local, slot, first, second,
                new Component(first, 1, "A1", Signals.Audio, 1),
                new Component(first, 2, "A2", Signals.Audio, 1),
                new Component(second, 1, "B1", Signals.Audio, 1),
            };
            foreach (var domain in domains)
            {
                domain.Layers = Layers.Application;
                domain.IsConnected = true;
            }
            NetManager.Instance.Domains.Register(rack);
            try
            {
                // The service reads the local host's sub-hosts once, when its type is first used.
                var hosts = Singleton<LocalHostProviderManager>.Instance;
                var formerProvider = hosts.LocalHostProvider;
                var replaced = formerProvider == null || formerProvider.LocalHost == null;
                if (replaced)
                {
                    hosts.RegisterLocalHostProvider(new TestLocalHost { LocalHost = rack });
                }
                RuntimeHelpers.RunClassConstructor(typeof(DomainDisplayNameQueryService).TypeHandle);
                if (replaced && formerProvider != null)
                {
                    hosts.RegisterLocalHostProvider(formerProvider);
                }
                IDomainDisplayNameQueryService service = new DomainDisplayNameQueryService();

                var names = service.GetDomainDisplayNamesAtLevelOfAddress(domains[6].Address, IoStyle.Source, Layers.Application);

                // The second I/O has no second input; its place is left out, the first I/O's is named.
                Assert.NotNull(names);
                Assert.Single(names);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(rack.Address);
            }
        }
    }
}
