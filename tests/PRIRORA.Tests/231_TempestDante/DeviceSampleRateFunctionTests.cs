using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.GenericControl;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.TempestDanteIODeviceGenericControl
{
    /// <summary>
    /// The Dante device sample rate function that 231's driver composer registers, as a device
    /// controller hands it a driver: the driver's rate shown, input refused while the device is
    /// offline, invalid with no device.
    /// </summary>
    [Collection("Console")]
    public class DeviceSampleRateFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void The_device_rate_is_shown_and_input_is_refused_while_the_device_is_offline()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var id = new FunctionId("DeviceSampleRate", AssignerRegularity.PerRemoteIODevice, 232);
            var function = new DeviceSampleRateAssignerFunction(id);
            var displayed = new List<ValueEventArgs>();
            var prepared = new List<PrepareEventArgs>();
            var control = new EventAssignerControl("DeviceSampleRateFunctionTests.1", AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => displayed.Add(e);
            control.PrepareChanged += (s, e) => prepared.Add(e);
            Assigner.TheAssigner.AssignById(control, id);

            Assert.True(PRIRORA.Tests.BlacklightIIBridgeDriver.BlacklightIIBridgeDriverTests.composed.Value);
            var driver = (BridgeDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(BridgeDeviceDriver), DanteDevicesHost.Instance, 44);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            function.DeviceDriver = driver;

            Assert.False(driver.IsOnline);
            Assert.Equal(OutputValidity.OutputValid, prepared.Last().OutputValid);
            Assert.Equal(InputValidity.InputInvalid, prepared.Last().InputValid);
            Assert.Equal(driver.AudioSampleRate, ((EnumValueEventArgs<SampleRate>)displayed.Last()).EnumValue);

            function.DeviceDriver = null;
            Assert.Equal(OutputValidity.OutputInvalid, prepared.Last().OutputValid);
        }
    }
}
