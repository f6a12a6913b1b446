using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using Xunit;

namespace PRIRORA.Tests.SB_16_12
{
    public class SB1612Tests
    {
        private static System.Attribute[] Behaviours<TEnum>(TEnum entry)
            where TEnum : struct
        {
            return AttributeHelpers.GetMultiFromEnumEntries<TEnum, System.Attribute>()[entry];
        }

        private static TAttribute On<TEnum, TAttribute>(TEnum entry)
            where TEnum : struct
            where TAttribute : System.Attribute
        {
            return AttributeHelpers.GetFromEnumEntries<TEnum, TAttribute>()[entry];
        }

        [Fact]
        public void DeviceContractsListTwoPointZeroThenThreePointZero()
        {
            var versions = new DeviceContractsAttribute().Versions;

            Assert.Equal(new[] { new Version(2, 0), new Version(3, 0) }, versions);
            Assert.Equal(ContractVersions.History.ToArray(), versions);
        }

        [Fact]
        public void SrcEnableOfTheDanteModuleComesOnlyWithContractThreePointZero()
        {
            Assert.Equal(true, DanteModuleWithSrcParameterId.Fitted.IsPresentInVersion(ContractVersions.VersionTwoPointZero));
            Assert.Equal(false, DanteModuleWithSrcParameterId.SrcEnabled.IsPresentInVersion(ContractVersions.VersionTwoPointZero));
            Assert.Equal(true, DanteModuleWithSrcParameterId.SrcEnabled.IsPresentInVersion(ContractVersions.VersionThreePointZero));
            Assert.Equal(true, AnalogueInputParameterId.CompensatedSignalClipFlag.IsPresentInVersion(ContractVersions.VersionTwoPointZero));
            Assert.NotEqual(true, AnalogueInputParameterId.Mute.IsPresentInVersion(new Version(1, 0)));
        }

        [Fact]
        public void GainRangesShiftWithThePadAndOperatingLevel()
        {
            var mic = new DecibelRange();
            var line = new DecibelRange();

            mic.ConfigureMicGainRange(false, MicGain.PadAmountDecibels);
            line.ConfigureLineGainRange(true, 4.0f);

            Assert.Equal(-28.0, mic.LowerLimitDecibels);
            Assert.Equal(16.0, mic.UpperLimitDecibels);
            Assert.Equal(-24.0, line.LowerLimitDecibels);
            Assert.Equal(10.0, line.UpperLimitDecibels);
        }

        [Fact]
        public void GainParametersStartInsideTheRangesTheirAttributesBuild()
        {
            var micGain = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGain);
            var micPoint = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGainCompensationPoint);
            var lineGain = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.LineGain);
            var trim = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGainCompensatingTrim);

            Assert.Equal(35f, micGain.InitialValue);
            Assert.Equal(25f, micPoint.InitialValue);
            Assert.Equal(0f, lineGain.InitialValue);
            foreach (var attribute in new[] { micGain, micPoint, lineGain })
            {
                var range = attribute.BuildRange();
                Assert.InRange(attribute.InitialValue.Value, range.LowerLimitDecibels, range.UpperLimitDecibels);
            }
            Assert.Equal(2.0, micPoint.BuildRange().LowerLimitDecibels);
            Assert.Equal(46.0, micPoint.BuildRange().UpperLimitDecibels);
            Assert.Equal(-100.0, trim.BuildRange().LowerLimitDecibels);
            Assert.Equal(100.0, trim.BuildRange().UpperLimitDecibels);
        }

        [Fact]
        public void IntegerSetsOfferTheOperatingLevelsAndThePadAmount()
        {
            var levels = On<DeviceParameterId, IntegerSetAttribute>(DeviceParameterId.OperatingLevel);
            var pad = On<AnalogueInputParameterId, IntegerSetAttribute>(AnalogueInputParameterId.PadAmount);

            Assert.Equal(new[] { 15, 18, 20, 22, 24 }, levels.Ints);
            Assert.Equal(24, levels.DefaultInt);
            Assert.Equal(OperatingLevels.Values, On<CompensatedDeviceParameterId, IntegerSetAttribute>(CompensatedDeviceParameterId.OperatingLevel).Ints);
            Assert.Equal(new[] { 30 }, pad.Ints);
            Assert.Equal(30, pad.DefaultInt);
        }

        [Fact]
        public void GainCompensationResetsNameTheirGainAndPointWithTheNullOffsetOfTheirTrim()
        {
            var mic = Behaviours(AnalogueInputParameterId.ResetMicGainCompensation)
                .OfType<ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>>().Single();
            var line = Behaviours(AnalogueInputParameterId.ResetLineGainCompensation)
                .OfType<ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>>().Single();
            var micTrim = Behaviours(AnalogueInputParameterId.MicGainCompensatingTrim)
                .OfType<ISpecifiesGainCompensationNullOffset>().Single();

            Assert.Equal(AnalogueInputParameterId.MicGain, mic.CompensatedGainParameterId);
            Assert.Equal(AnalogueInputParameterId.MicGainCompensationPoint, mic.CompensationPointParameterId);
            Assert.Equal(micTrim.DefaultNullOffset, mic.DefaultNullOffset);
            Assert.Equal(AnalogueInputParameterId.LineGain, line.CompensatedGainParameterId);
            Assert.Equal(AnalogueInputParameterId.LineGainCompensationPoint, line.CompensationPointParameterId);
            Assert.Equal(0f, line.DefaultNullOffset);
            Assert.Empty(Behaviours(AnalogueInputParameterId.LineGainCompensatingTrim).OfType<ISpecifiesGainCompensationNullOffset>());
        }

        [Fact]
        public void DeviceMacrosAndOwnershipAreMarkedForTheDriver()
        {
            var channelMacros = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null).Select(entry => entry.Key).OrderBy(id => id).ToArray();

            Assert.Equal(new[] { DeviceParameterId.OwnAllUnownedChannels, DeviceParameterId.OwnOrTakeAllChannels, DeviceParameterId.ReleaseAllOwnedChannels }, channelMacros);
            Assert.False(On<DeviceParameterId, SwitchMacroAttribute>(DeviceParameterId.AttentionClearAll).MacroFireState);
            Assert.True(On<DeviceParameterId, SwitchMacroAttribute>(DeviceParameterId.RecalibrateAll).MacroFireState);
            Assert.NotNull(On<DeviceParameterId, SubjectToOwnershipAttribute>(DeviceParameterId.DeviceReset));
            Assert.Null(On<DigitalOutputParameterId, SubjectToOwnershipAttribute>(DigitalOutputParameterId.Mute));
            Assert.Equal(new[] { AnalogueInputParameterId.LocalOwnership },
                AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, ProvidesLocalOwnershipStateAttribute>()
                    .Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray());
        }

        [Fact]
        public void ChannelEntriesMapToTheDeviceParametersOfTheSameMeaning()
        {
            Assert.Equal(ParameterId.MicGain, On<AnalogueInputParameterId, ParameterIdAttribute>(AnalogueInputParameterId.MicGain).ParameterId);
            Assert.Equal(ParameterId.Owner, On<AnalogueInputParameterId, ParameterIdAttribute>(AnalogueInputParameterId.LocalOwnership).ParameterId);
            Assert.Equal(ParameterId.CompensatedInputClip, On<CompensatedAnalogueInputParameterId, ParameterIdAttribute>(CompensatedAnalogueInputParameterId.CompensatedSignalClipFlag).ParameterId);
            Assert.Equal(ParameterId.DigitalOutputMute, On<DigitalOutputParameterId, ParameterIdAttribute>(DigitalOutputParameterId.Mute).ParameterId);
            Assert.Null(On<AnalogueInputParameterId, ParameterIdAttribute>(AnalogueInputParameterId.PadAmount));
        }
    }
}
