using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class RenraTroParameterTests
    {
        private static readonly VersionedActionHistory NoHistory = new VersionedActionHistory(Enumerable.Empty<ISpecifiesVersionedAction>());

        [Fact]
        public void ADriverParameterIsAComponentOfTheDeviceDomain()
        {
            var driver = new TestUnitDriver(DanteDevicesHost.Instance, 7);
            var gain = new PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter(ParameterHost.Context("RT.Driver"), 0);

            var component = driver.BuildRenraTroParameter(ParameterId.OperatingLevel, gain, NoHistory, 2u);

            Assert.Equal(ParameterId.OperatingLevel, component.Id.ParameterId);
            Assert.True(component.Id.OwnershipDomainIdApplies);
            Assert.Equal(DomainId.Device, component.Id.OwnershipDomainId);
            Assert.Equal(2u, component.Id.Channel);
        }

        [Fact]
        public void AParameterOfAnyOtherHostIsNumberedByTheOffsetAloneWithoutADomain()
        {
            var host = new ParameterHost();
            var gain = new PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter(ParameterHost.Context("RT.Other"), 0);

            var component = host.BuildRenraTroParameter(ParameterId.OperatingLevel, gain, NoHistory, 5u);

            Assert.False(component.Id.OwnershipDomainIdApplies);
            Assert.Equal(5u, component.Id.Channel);
        }
    }
}
