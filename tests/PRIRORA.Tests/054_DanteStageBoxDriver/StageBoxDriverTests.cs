using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.WelveZo.Ownership;
using Xunit;

namespace PRIRORA.Tests.DanteStageBoxDriver
{
    /// <summary>
    /// Stage box drivers built through the composed factories and integrated, as the program does
    /// for a box it finds on the network; each test has its own box index on the shared host.
    /// </summary>
    public class StageBoxDriverTests
    {
        private static IHostsAccessibleDeviceParameters<TId> Parameters<TId>(object hostsParameters) where TId : struct
            => (IHostsAccessibleDeviceParameters<TId>)hostsParameters;

        [Fact]
        public void AnEightInOutBoxBuildsItsAnalogueChannelsAndGpiosInTheirOwnershipDomains()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 41);

            var audio = driver.GetDeviceIOCollection(SubHostId.Audio);
            Assert.Equal(8, audio.Inputs.Count());
            Assert.Equal(8, audio.Outputs.Count());
            var gpio = driver.GetDeviceIOCollection(SubHostId.Gpi);
            Assert.Equal(4, gpio.Inputs.Count());
            Assert.Equal(4, gpio.Outputs.Count());

            Assert.All(audio.Inputs.Cast<DanteDeviceIO>(), input => Assert.Equal(DomainId.AnalogueInputChannel, input.OwnershipDomainId));
            Assert.All(gpio.Outputs.Cast<DanteDeviceIO>(), output => Assert.Equal(DomainId.Gpo, output.OwnershipDomainId));
            Assert.Equal("1", Parameters<AnalogueInputParameterId>(audio.Inputs.First())
                .GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name).FormattedValue);
        }

        [Fact]
        public void AClipOnAnInputRaisesTheBoxsSignalClipped()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 42);
            var clipped = Parameters<DeviceParameterId>(driver).GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnySignalClipped);
            Assert.False(clipped.FormattedValue);

            var input = Parameters<AnalogueInputParameterId>(driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.Last());
            input.GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.UncompensatedSignalClipFlag).ProcessNativeValue(true);

            Assert.True(clipped.FormattedValue);
        }

        [Fact]
        public void AnOverloadedOutputRaisesTheBoxsSignalClipped()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 43);
            var clipped = Parameters<DeviceParameterId>(driver).GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnySignalClipped);

            var output = (AudioChannel<AnalogueOutputParameterId>)driver.GetDeviceIOCollection(SubHostId.Audio).Outputs.First();
            ((IHandlesSignalOverload)output.SignalOverloadFlagParameter).HandleOverload();

            Assert.True(clipped.FormattedValue);
        }

        [Fact]
        public void AttentionOnAnOutputEngagesTheBoxsAttention()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 44);
            var attention = Parameters<DeviceParameterId>(driver).GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnyAttentionEngaged);
            Assert.False(attention.FormattedValue);

            var output = Parameters<AnalogueOutputParameterId>(driver.GetDeviceIOCollection(SubHostId.Audio).Outputs.Last());
            output.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.Attention).ProcessNativeValue(true);

            Assert.True(attention.FormattedValue);
        }

        [Fact]
        public void TheBoxsAutoPadIsCarriedToEveryInput()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 45);
            var inputs = driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.Select(Parameters<AnalogueInputParameterId>).ToArray();
            Assert.All(inputs, input => Assert.False(input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.AutoPadEnable).FormattedValue));

            Parameters<DeviceParameterId>(driver).GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable).ProcessNativeValue(true);

            Assert.All(inputs, input => Assert.True(input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.AutoPadEnable).FormattedValue));
        }

        [Fact]
        public void ASixteenInputBoxHasInputsAndGpiosButNoOutputs()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.SixteenIn, 46);

            var audio = driver.GetDeviceIOCollection(SubHostId.Audio);
            Assert.Equal(16, audio.Inputs.Count());
            Assert.Empty(audio.Outputs);
            Assert.Equal(4, driver.GetDeviceIOCollection(SubHostId.Gpi).Outputs.Count());
        }

        [Fact]
        public void ACompensatedBoxNumbersItsInputsAfterTheBoxsOwnTransmitChannelsAndRollsUpTheirClips()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.CompensatedEightInOut, 47);

            var inputs = driver.GetDeviceIOCollection(SubHostId.Audio).Inputs.Cast<DanteDeviceIO<CompensatedAudioInputChannelParameterId>>().ToArray();
            Assert.Equal(8, inputs.Length);
            Assert.Empty(driver.GetDeviceIOCollection(SubHostId.Audio).Outputs);
            Assert.Null(driver.GetDeviceIOCollection(SubHostId.Gpi));
            // The compensated channels are the box's transmit channels 9 to 16.
            Assert.Equal(Enumerable.Range(9, 8).Select(n => (ushort)n), inputs.Select(input => input.RenraTroComponentsChannelNumber));

            var clipped = Parameters<CompensatedDeviceParameterId>(driver).GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AnySignalClipped);
            inputs[2].GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedSignalClipFlag).ProcessNativeValue(true);
            Assert.True(clipped.FormattedValue);
        }

        [Fact]
        public void ABoxReportsEachDiagnosticEventAsAnInputOfItsDiagnosticEventsSubHost()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 40);

            var events = driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents);
            var ids = System.Enum.GetValues(typeof(PRIRORA.WelveZo.EventId)).Cast<PRIRORA.WelveZo.EventId>().ToArray();
            Assert.Equal(ids.Length, events.Inputs.Count());
            Assert.All(events.Inputs, input => Assert.IsType<PRIRORA.DanteStageBox.Driver.DiagnosticEvent>(input));
            Assert.Equal("ConMon status error: timed-out", events.Inputs.ElementAt(1).ToString());
        }
    }
}
