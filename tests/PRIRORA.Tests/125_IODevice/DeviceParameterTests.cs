using System.Collections.Generic;
using PRIRORA.SolraLor.Parameters;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class DeviceParameterTests
    {
        [Fact]
        public void SetValueIsWrittenToTheDeviceAndReadBack()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-p");
            var mute = new PRIRORA.IODevice.Parameter.OneBitDeviceParameter(driver, 3, "mute", false);
            var seen = new List<bool>();
            mute.ValueUpdated += (s, e) => seen.Add(e.Value);

            Assert.True(mute.RequestSet(true));

            Assert.Equal(1 << 3, driver.Word);
            Assert.True(mute.FormattedValue);
            Assert.True(mute.CheckDataIntegrity());
            Assert.Equal(new[] { true }, seen);
        }

        [Fact]
        public void DeviceValueThatDiffersFromTheSetValueIsIgnoredUnderDefaultPolicy()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-p");
            var mute = new PRIRORA.IODevice.Parameter.OneBitDeviceParameter(driver, 0, "mute", false);
            mute.RequestSet(true);

            Assert.False(mute.ProcessNativeValue((ushort)0));
            Assert.True(mute.FormattedValue);

            mute.PropagationPolicy = PropagationPolicy.AlwaysAccept;
            Assert.True(mute.ProcessNativeValue((ushort)0));
            Assert.False(mute.FormattedValue);
        }

        [Fact]
        public void ReadOnlyTokenMakesTheParameterReadOnlyUntilReleased()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-p");
            var mute = new PRIRORA.IODevice.Parameter.OneBitDeviceParameter(driver, 0, "mute", false);
            var token = new object();

            Assert.True(mute.UpdateReadOnly(token, true));
            Assert.False(mute.UpdateReadOnly(token, true));
            Assert.True(mute.IsReadOnly);
            Assert.Equal(PropagationPolicy.Enforce, mute.PropagationPolicy);
            Assert.False(mute.RefreshNativeValue());

            Assert.True(mute.UpdateReadOnly(token, false));
            Assert.False(mute.IsReadOnly);
        }

        [Fact]
        public void NetParameterSetsTheDeviceParameter()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-p");
            var mute = new PRIRORA.IODevice.Parameter.OneBitDeviceParameter(driver, 1, "mute", false);

            mute.BuildNetParameter();
            var net = Assert.IsType<BoolParameter>(mute.NetParameter);

            Assert.Equal(Families.Device, net.Family);
            Assert.True(net.RequestSetValue(true));
            Assert.Equal(2, driver.Word);
            Assert.Equal(true, net.Value);
        }
    }
}
