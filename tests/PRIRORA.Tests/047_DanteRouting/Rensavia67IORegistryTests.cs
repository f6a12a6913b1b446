using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using Xunit;

namespace PRIRORA.Tests.DanteRouting
{
    public class Rensavia67IORegistryTests
    {
        [Fact]
        public void ARegisteredSdpDeviceIoIsFoundAsTheStreamSlotBeforeIt()
        {
            var host = new Host("Stream B", new DeviceID("6a7b8c9d0e1f"), SdpDevice.Classification);
            NetManager.Instance.Domains.Register(host);
            var address = new Address(host.Address.HostID, 1, 1, IoStyle.Input, 3);
            try
            {
                Rensavia67IORegistry.Register(address, new SdpDevice(host));

                Assert.True(Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out var source));
                Assert.Equal(new Rensavia67AudioSource("6a7b8c9d0e1f", 2), source);

                Rensavia67IORegistry.Deregister(address);
                Assert.False(Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out _));
            }
            finally
            {
                Rensavia67IORegistry.Deregister(address);
                NetManager.Instance.Domains.Deregister(host.Address).ToArray();
            }
        }
    }
}
