using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class DomainsBuilderTests
    {
        private static Slot NewSlot()
        {
            var host = new Host(new HostID(0x31), "Box");
            var subHost = new SubHost(host, 1, "Audio");
            return new Slot(subHost, 2, "Card");
        }

        [Fact]
        public void AudioChannelGetsAnIoUnderTheSlotWithItsComponents()
        {
            var slot = NewSlot();

            var builder = new AudioChannelDomainsBuilder(slot, 7, 2, IoStyle.Input);

            Assert.Equal(new Address(new HostID(0x31), 1, 2, IoStyle.Input, 7), builder.Io.Address);
            Assert.Equal("7", builder.Io.Name);
            Assert.Equal(Signals.Audio, builder.Io.CarriedSignals);
            Assert.Equal(2, builder.Components.Length);
            Assert.Equal(new ushort[] { 1, 2 }, new[] { builder.Components[0].Address.Component, builder.Components[1].Address.Component });
        }

        [Fact]
        public void BuildingTheSameChannelAgainReusesItsIoAndRenamesIt()
        {
            var slot = NewSlot();
            var first = new AudioChannelDomainsBuilder(slot, 3, 2, IoStyle.Output);

            var second = new DeviceIODomainsBuilder(slot, 3, 2, IoStyle.Output, Signals.Audio, 1, "Out ");

            Assert.Same(first.Io, second.Io);
            Assert.Equal("Out 3", second.Io.Name);
            Assert.Equal(first.Components, second.Components);
        }
    }
}
