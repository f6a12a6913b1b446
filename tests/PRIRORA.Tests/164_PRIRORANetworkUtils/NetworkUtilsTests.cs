using System;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.NetworkUtils;
using Xunit;

namespace PRIRORA.Tests.NetworkUtils
{
    public class NetworkUtilsTests
    {
        [Fact]
        public void AnAdapterAddressMustBeAFullDottedQuadThatIsNeitherAnyNorBroadcast()
        {
            Assert.True(IpAddressUtils.IsLegalAdapterIpv4Address("127.0.0.1"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("127.1"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("0.0.0.0"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("255.255.255.255"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address(" "));
        }

        [Fact]
        public void AnyParsableAddressIsAValidIpString()
        {
            Assert.True(IpAddressUtils.ValidIpv4String("127.1"));
            Assert.True(IpAddressUtils.ValidIpv4String("::1"));
            Assert.False(IpAddressUtils.ValidIpv4String("not an address"));
            Assert.False(IpAddressUtils.ValidIpv4String(null));
        }

        [Fact]
        public void TheLocalHostsInterfacesLeaveOutLoopback()
        {
            Assert.DoesNotContain(LocalHost.GetAllNonLoopbackInterfaces(),
                ni => ni.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        }

        [Fact]
        public void IpSettingsOfAnUnknownInterfaceAreTheDefaultAddress()
        {
            var settings = new NetworkInterfaceUtils().GetIpSettings(Guid.NewGuid().ToString("B"));

            Assert.Equal("0.0.0.0", settings.IpAddr);
        }

        [Fact]
        public void StatusAndErrorCodesOutsideTheKnownRangeAreUnknown()
        {
            Assert.Equal(ConnStatus.Connected, ((ushort)2).GetConnStatus());
            Assert.Equal(ConnStatus.OtherUnknown, ((ushort)13).GetConnStatus());
            Assert.Equal(ConfigManagerErrorCode.DeviceIsDisabled, 22u.GetConfigManagerErrorCode());
            Assert.Equal(ConfigManagerErrorCode.UnknownWmiValue, 99u.GetConfigManagerErrorCode());
        }

        [Fact]
        public void AdaptersCannotBeQueriedBeforeDetection()
        {
            Assert.Throws<InvalidOperationException>(() => new NetworkAdapters().GetAdapterConfig(NetAdapterId.Lan));
        }

        [Fact]
        public void AnEarlierSubscriberGetsTheAvailabilityEventOnlyOnce()
        {
            var config = new AdapterConfig(NetAdapterId.DantePrimary);
            ((IAdapterChangeReceiver)config).HardwareSettingsChanged(new HwSettings
            {
                ConfigManagerErrCode = ConfigManagerErrorCode.DeviceOk,
                Availability = DeviceAvailablity.RunningOrFullPower,
            });
            int firstCalls = 0;
            config.AvailabilityChanged += (s, e) => firstCalls++;
            config.AvailabilityChanged += (s, e) => { };

            Assert.Equal(1, firstCalls);
        }

        [Fact]
        public void AnUnreadableMaskOfAHigherPriorityAdapterIsNoSubnetClash()
        {
            var config = new AdapterConfig(NetAdapterId.DanteSecondary);
            ((IAdapterChangeReceiver)config).IpSettingsChanged(new IpSettings("192.168.1.10") { IpEnabled = true, NetMask = "255.255.255.0" });
            var validation = new AdapterSubnetValidation(config);

            validation.PriorityAdapterIpSettingsChanged(NetAdapterId.DantePrimary,
                new IpSettings("10.0.0.10") { IpEnabled = true, NetMask = "255.255.x.0" });

            Assert.False(validation.IpSubnetIsClashing);
        }

        [Fact]
        public void AnAdapterThatLosesItsAddressNoLongerClashes()
        {
            var config = new AdapterConfig(NetAdapterId.DanteSecondary);
            ((IAdapterChangeReceiver)config).IpSettingsChanged(new IpSettings("192.168.1.10") { IpEnabled = true, NetMask = "255.255.255.0" });
            var validation = new AdapterSubnetValidation(config);
            validation.PriorityAdapterIpSettingsChanged(NetAdapterId.DantePrimary,
                new IpSettings("192.168.1.20") { IpEnabled = true, NetMask = "255.255.255.0" });
            Assert.True(validation.IpSubnetIsClashing);

            ((IAdapterChangeReceiver)config).IpSettingsChanged(new IpSettings("0.0.0.0") { IpEnabled = true, NetMask = "255.255.255.0" });

            Assert.False(validation.IpSubnetIsClashing);
        }
    }
}
