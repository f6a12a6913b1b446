using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.GenericControl;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.TempestDanteIODeviceGenericControl
{
    /// <summary>
    /// The Dante device status functions as a device controller hands them a driver: the PSU
    /// statuses of the device's PSU sub-host shown as a bool list, invalid with no device.
    /// </summary>
    [Collection("Console")]
    public class DeviceStatusFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static int s_next;

        private static EventAssignerControl Control(FunctionId functionId, List<ValueEventArgs> displayed, List<PrepareEventArgs> prepared)
        {
            var control = new EventAssignerControl("DeviceStatusFunctionTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => displayed.Add(e);
            control.PrepareChanged += (s, e) => prepared.Add(e);
            TheAssigner().AssignById(control, functionId);
            return control;
        }

        private static BridgeDeviceDriver IntegratedDriver(ushort index)
        {
            Assert.True(PRIRORA.Tests.BlacklightIIBridgeDriver.BlacklightIIBridgeDriverTests.composed.Value);
            var driver = (BridgeDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(BridgeDeviceDriver), DanteDevicesHost.Instance, index);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            return driver;
        }

        [Fact]
        public void The_PSU_statuses_of_the_device_are_shown_and_follow_its_status_parameters()
        {
            TheAssigner();
            var id = new FunctionId("DevicePsuStatuses", AssignerRegularity.PerRemoteIODevice, 231);
            var function = new DevicePsuStatusesAssignerFunction(id);
            var displayed = new List<ValueEventArgs>();
            var prepared = new List<PrepareEventArgs>();
            Control(id, displayed, prepared);

            var driver = IntegratedDriver(43);
            function.DeviceDriver = driver;

            Assert.Equal(OutputValidity.OutputValid, prepared.Last().OutputValid);
            var statuses = driver.GetDeviceIOCollection(SubHostId.Psu).Inputs
                .Select(psu => psu.DeviceParameters.OfType<SwitchDeviceParameter>().Single()).ToArray();
            Assert.Equal(2, statuses.Length);
            Assert.True(statuses[1].ProcessNativeValue((object)true, false));
            Assert.Equal(new[] { false, true }, ((BoolListValueEventArgs)displayed.Last()).BoolListValue);

            function.DeviceDriver = null;
            Assert.Equal(OutputValidity.OutputInvalid, prepared.Last().OutputValid);
            var shown = displayed.Count;
            Assert.True(statuses[0].ProcessNativeValue((object)true, false));
            Assert.Equal(shown, displayed.Count);
        }
    }
}
