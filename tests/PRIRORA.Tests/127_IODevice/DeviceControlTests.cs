using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Tests.IODevice;
using Xunit;

namespace PRIRORA.Tests.IODeviceGenericControl
{
    /// <summary>
    /// The device control of one host: a devices monitor of the kind the device parts derive (it
    /// reports the indices in use) with the components the bootstrap composer registers. Its
    /// console-wide functions can be made once per process, so every test shares it and uses its
    /// own device index.
    /// </summary>
    public class DeviceControlTests
    {
        private const AssignerRegularity Regularity = AssignerRegularity.PerNetworkIOCard;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private sealed class Monitor : DevicesMonitor, IReportsAllocatedIndices
        {
            public Monitor(IHostsDevices host) : base(host, Regularity)
            {
                new DeviceRangeIndicesMonitor(Regularity, this);
            }

            protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
            {
                base.HandleControllerConnected(deviceDriver);
                AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
            }

            protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
            {
                base.HandleControllerDisconnected(deviceDriver);
                AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
            }

            public int[] AllocatedIndices => ControlledIndices.ToArray();

            public event EventHandler AllocatedIndicesChanged;
        }

        private static readonly TestHost s_host = new TestHost();

        private static readonly Lazy<Monitor> s_monitor = new Lazy<Monitor>(() =>
        {
            TheAssigner();
            new Composer();
            return new Monitor(s_host);
        });

        private static int s_next;

        private static EventAssignerControl Control(FunctionId functionId, List<ValueEventArgs> displayed = null)
        {
            var control = new EventAssignerControl("DeviceControlTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            if (displayed != null)
                control.DisplayChanged += (s, e) => displayed.Add(e);
            TheAssigner().AssignById(control, functionId);
            return control;
        }

        private static TestDriver Integrate(int index)
        {
            _ = s_monitor.Value;
            var driver = new DeviceBuilder(s_host).GetOrBuildDevice<TestDriver>(new TestDriverFactory(), index, DeviceOrigin.Forced);
            Assert.True(driver.IntegrateIntoEnvironment(new TestEnvironment()));
            return driver;
        }

        private static void Remove(TestDriver driver)
        {
            Assert.Equal(DeviceCollection.Result.Success, s_host.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
        }

        private static BoolGenericFunction MuteFunction(TestDriver driver) =>
            (BoolGenericFunction)s_monitor.Value.GetDeviceControllerForHostingIndex(driver.IndexOnHost).GetParameterControllerForParameter(driver.Mute.NetParameter)?.GenericFunction;

        private static FunctionId IdOf(GenericFunction function) => ((AssignableFunction)function.GenericAssignerFunction).Id;

        [Fact]
        public void AnIntegratedDevicesParameterIsControlledFromAFunctionOfItsSlot()
        {
            var driver = Integrate(3);
            var function = MuteFunction(driver);
            var id = IdOf(function);
            var control = Control(id);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(1, driver.Word & 1);

            driver.Mute.PropagationPolicy = PRIRORA.SolraLor.Parameters.PropagationPolicy.AlwaysAccept;
            driver.Mute.ProcessNativeValue((ushort)0);

            Assert.False(function.CurrentBoolValue.BoolValue);
            Assert.Equal(new[] { driver.Mute.NetParameter.Name, Regularity.ToString(), "4", "0" }, new[] { id.Name, id.Regularity.ToString(), id.Regular.ToString(), id.Index.ToString() });
        }

        [Fact]
        public void TheNextDeviceInASlotIsControlledFromTheSameFunction()
        {
            var first = Integrate(5);
            var function = MuteFunction(first);
            var prepared = new List<PrepareEventArgs>();
            var control = Control(IdOf(function));
            control.PrepareChanged += (s, e) => prepared.Add(e);

            Remove(first);

            Assert.Null(MuteFunction(first));
            Assert.Equal(OutputValidity.OutputInvalid, prepared.Last().OutputValid);
            Assert.Contains(5, s_monitor.Value.ControlledIndices);

            var second = Integrate(5);
            Assert.Same(function, MuteFunction(second));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Equal(1, second.Word & 1);
            Assert.Equal(0, first.Word & 1);
        }

        [Fact]
        public void TheIndicesInUseArePublishedForTheClients()
        {
            var published = new List<ValueEventArgs>();
            _ = s_monitor.Value;
            Control(new FunctionId(Regularity.ToString(), AssignerRegularity.PerRemoteIODevice, 0, 0), published);

            Integrate(7);

            Assert.Contains(7, ((IntListValueEventArgs)published.Last()).IntListValue);
        }

        [Fact]
        public void ASlotsNameFunctionShowsTheDevicesNameAndRenamesItFromText()
        {
            var shown = new List<ValueEventArgs>();
            var driver = Integrate(9);
            var control = Control(new FunctionId("DeviceName", Regularity, 10, 0), shown);

            control.Send(new TextValueEventArgs("Stage Left"));

            Assert.Equal("Stage Left", driver.Name);
            Assert.Equal("Stage Left", ((TextValueEventArgs)shown.Last()).TxtValue);
        }

        [Fact]
        public void DeviceSettingsEnteredOnTheHostsFunctionAreAppliedToTheDevice()
        {
            var driver = Integrate(13);
            var control = Control(new ChangeDeviceSettingsAssignerFunction(Regularity, 0, 1, s_host.HostedDevices).Id);

            control.Send(new DeviceIOSettingsValueEventArgs { DeviceIndex = 13, Settings = new DeviceSettings { Name = "Rack" } });

            Assert.Equal("Rack", driver.Name);
        }

        [Fact]
        public void AcceptingAConflictOnTheHostsFunctionHostsTheConflictingDevice()
        {
            TheAssigner();
            var host = new TestHost();
            var second = new TestDriver(host, 0, "second");
            host.AttachDevice(new TestDriver(host, 0, "first"));
            host.AttachDevice(second);
            var control = Control(new ResolveDeviceConflictAssignerFunction(Regularity, 0, 2, host).Id);

            control.Send(new DeviceConflictValueEventArgs { Index = 0, Action = Conflict.Action.Accept });

            Assert.Same(second, host.GetDeviceAtIndex(0));
        }

        [Fact]
        public void ClearingAllAttentionLedsPulsesEachRegisteredClearParameter()
        {
            _ = s_monitor.Value;
            GlobalClearAllAttentionLeds.Isolated(TheAssigner(), () =>
            {
                var driver = new TestDriver(new TestHost(), 0, "dev-attention");
                var clear = new OneBitDeviceParameter(driver, 2, "clear", false);
                clear.BuildNetParameter();
                var written = new List<bool>();
                clear.ValueUpdated += (s, e) => written.Add(e.Value);
                var controller = new ClearAttentionLedsParameterController("DeviceControlTests.ClearAttentionLeds", AssignerRegularity.PerConsole, 0, 0);
                clear.NetParameter.Attach(controller, ControlLevel.Control);
                GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction((BoolGenericFunction)controller.GenericFunction);

                Control(GlobalClearAllAttentionLedsFunction.Instance.Id).Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

                Assert.Equal(new[] { true, false }, written);
                Assert.False(((BoolGenericFunction)controller.GenericFunction).CurrentBoolValue.BoolValue);
            });
        }
    }
}
