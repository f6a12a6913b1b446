using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.Metering;
using Xunit;

namespace PRIRORA.Tests.SB_16_12_Driver
{
    public class DriverTests
    {
        private static readonly Owner OtherHost = new Owner(new OwnerId(0x1612UL), new OwnerName("OtherDesk"), 0);

        // The composer registers with process-wide registries, which refuse a second registration,
        // so it runs once for all tests here.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            Assert.NotNull(global::PRIRORA.Tests.TempestDanteIODevice.ParameterFactoryBuilderTests.bootstrap.Value);
            global::PRIRORA.SB_16_12.Driver.DriverComposer.ComposeDriver();
            return true;
        });

        private static TParameter Parameter<TId, TParameter>(object host, TId id)
            where TId : struct where TParameter : PRIRORA.IODevice.Parameter.DeviceParameter
            => ((IHostsAccessibleDeviceParameters<TId>)host).GetDeviceParameter<TParameter>(id);

        private sealed class OtherDeviceLookup : ParameterFactoryLookup<DeviceParameterId>
        {
            protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get; } = new Dictionary<DeviceParameterId, Type>();
        }

        [Fact]
        public void ComposeDriverRegistersBothDevicesAndTheParameterIdLookups()
        {
            Assert.True(composed.Value);

            var classifications = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.Keys.OfType<DanteDeviceClassification>()
                .Where(classification => classification.Name.StartsWith("SB 16.12")).ToArray();
            Assert.Equal(new[] { "SB1612-Comp", "SB1612-Mn" }, classifications.Select(classification => classification.DefaultName).OrderBy(name => name));
            // Without model ids no browsed device matches them, and neither stands in for unknown devices.
            Assert.All(classifications, classification => Assert.False(classification.IsGeneric));
            Assert.Contains(typeof(DeviceParameterId), Snapshot.GetKnownTypes());
            Assert.Throws<ArgumentException>(() => ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherDeviceLookup()));
        }

        [Fact]
        public void TheADeviceBuildsItsAnalogueRensaviaModuleSwitchAndEventIO()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynA_Title, 61);

            Assert.Equal(new[] { 16, 8 }, new[] { driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.Count(), driver.GetDeviceIOCollection(SubHostId.Audio).Outputs.Count() });
            Assert.Equal(new[] { 4, 4 }, new[] { driver.GetDeviceIOCollection(SubHostId.Rensavia).Inputs.Count(), driver.GetDeviceIOCollection(SubHostId.Rensavia).Outputs.Count() });
            // Module 2 carries sample rate conversion; one channel switch input per RENSAVIA input pair.
            Assert.Equal(new[] { "DanteModule", "DanteModuleWithSrc" }, driver.GetDeviceIOCollection(SubHostId.DanteModule).Inputs.Select(module => module.GetType().Name));
            Assert.Equal(2, driver.GetDeviceIOCollection(SubHostId.ChannelSwitch).Inputs.Count());
            Assert.NotEmpty(driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents).Inputs);
            // Analogue channels come before RENSAVIA ones.
            Assert.Equal(20, driver.GetInputAudioChannelDrivers().AllChannels.Count());
            Assert.Equal(12, driver.GetOutputAudioChannelDrivers().AllChannels.Count());
            Assert.Same(driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.First(), driver.GetInputAudioChannelDrivers().AllChannels.First());
        }

        [Fact]
        public void TheOperatingLevelShiftsTheGainRangesOfEveryAnalogueInput()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynA_Title, 62);
            var level = Parameter<DeviceParameterId, IntDeviceParameter>(driver, DeviceParameterId.OperatingLevel);
            var lastInput = driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.Last();
            var micGain = Parameter<AnalogueInputParameterId, GainDeviceParameter>(lastInput, AnalogueInputParameterId.MicGain);

            level.ProcessNativeValue(18);
            var upper = micGain.Range.UpperLimitDecibels;
            level.ProcessNativeValue(22);

            Assert.Equal(upper + 4, micGain.Range.UpperLimitDecibels);
        }

        [Fact]
        public void AnInputsAttentionAndAnOutputsOverloadShowOnTheDevice()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynA_Title, 63);
            var anyAttention = Parameter<DeviceParameterId, LogicalOrDeviceParameter>(driver, DeviceParameterId.AnyAttentionEngaged);
            var anyClipped = Parameter<DeviceParameterId, LogicalOrDeviceParameter>(driver, DeviceParameterId.AnySignalClipped);
            var audio = driver.GetDeviceIOCollection(SubHostId.Audio);

            Assert.False(anyAttention.FormattedValue);
            Parameter<AnalogueInputParameterId, SwitchDeviceParameter>(audio.Inputs.ElementAt(3), AnalogueInputParameterId.Attention).ProcessNativeValue(true);
            Assert.True(anyAttention.FormattedValue);

            Assert.False(anyClipped.FormattedValue);
            ((IHandlesSignalOverload)((AudioChannel<AnalogueOutputParameterId>)audio.Outputs.Last()).SignalOverloadFlagParameter).HandleOverload();
            Assert.True(anyClipped.FormattedValue);
        }

        [Fact]
        public void TheChannelOwnershipMacrosActOnTheAnalogueAndRensaviaInputs()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynA_Title, 64);
            var ownAll = Parameter<DeviceParameterId, OwnAllUnownedDomainsDeviceParameter>(driver, DeviceParameterId.OwnAllUnownedChannels);
            Assert.True(ownAll.IsReadOnly);

            var rensaviaInput = driver.GetDeviceIOCollection(SubHostId.Rensavia).Inputs.First();
            Parameter<DigitalInputParameterId, LocalOwnershipStateDeviceParameter>(rensaviaInput, DigitalInputParameterId.LocalOwnership).ProcessNativeValue(OtherHost);
            Assert.False(ownAll.IsReadOnly);
        }

        [Fact]
        public void TheDevicesOwnershipStateGatesItsChannelSwitchInputs()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynA_Title, 65);
            var source = Parameter<ChannelSwitchInputParameterId, PRIRORA.IODevice.Parameter.DeviceParameter>(
                driver.GetDeviceIOCollection(SubHostId.ChannelSwitch).Inputs.First(), ChannelSwitchInputParameterId.SrcInput);

            Parameter<DeviceParameterId, LocalOwnershipStateDeviceParameter>(driver, DeviceParameterId.LocalOwnership).ProcessNativeValue(OtherHost);

            Assert.Equal(OwnershipState.OtherHost, ((IOwnable)driver).OwnershipContext.LocalOwnershipStateParameter.FormattedValue);
            Assert.True(source.IsReadOnly);
        }

        [Fact]
        public void TheADeviceTakesItsRoutingDeviceGoingAway()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynA_Title, 67);

            using (var routingDevice = new RoutingDevice(DanteAPI.Devices))
            {
                driver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;

                // The device leaves the network: the host keeps no routing device.
                Assert.Null(Record.Exception(() => driver.DanteRoutingDeviceHost.RoutingDevice = null));
                Assert.Null(driver.DanteRoutingDeviceHost.RoutingDevice);
            }
        }

        [Fact]
        public void TheBDeviceHasCompensatedInputsOnlyWhoseClipFlagsShowOnTheDevice()
        {
            var driver = StageBoxTestBed.Integrated(composed, Constants.BrooklynB_Title, 66);
            var audio = driver.GetDeviceIOCollection(SubHostId.Audio);

            Assert.Equal(16, audio.Inputs.Count());
            Assert.Empty(audio.Outputs);
            Assert.Null(driver.GetDeviceIOCollection(SubHostId.DanteModule));

            var anyClipped = Parameter<CompensatedDeviceParameterId, LogicalOrDeviceParameter>(driver, CompensatedDeviceParameterId.AnySignalClipped);
            Parameter<CompensatedAnalogueInputParameterId, LatchingFlagDeviceParameter>(audio.Inputs.First(), CompensatedAnalogueInputParameterId.CompensatedSignalClipFlag).ProcessNativeValue(true);
            Assert.True(anyClipped.FormattedValue);
        }
    }
}
