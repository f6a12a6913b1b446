using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using Xunit;

namespace PRIRORA.Tests.DanteStageBox
{
    public class DanteStageBoxTests
    {
        private static TAttribute On<TEnum, TAttribute>(TEnum entry)
            where TEnum : struct
            where TAttribute : System.Attribute
        {
            return AttributeHelpers.GetFromEnumEntries<TEnum, TAttribute>()[entry];
        }

        [Fact]
        public void MicGainRangeIsOneToFiftyFiveDecibelsWithAutoPadLoweringOnlyTheMinimum()
        {
            var plain = new DecibelRange();
            var autoPadded = new DecibelRange();

            plain.ConfigureMicGainRange(false, 0.0f);
            autoPadded.ConfigureMicGainRange(true, -2.0f);

            Assert.Equal(1.0, plain.LowerLimitDecibels);
            Assert.Equal(55.0, plain.UpperLimitDecibels);
            Assert.Equal(-21.0, autoPadded.LowerLimitDecibels);
            Assert.Equal(53.0, autoPadded.UpperLimitDecibels);
        }

        [Fact]
        public void LineGainRangeIsMinusTenToTwentyDecibelsMovedByTheShiftWhateverTheAutoPad()
        {
            var range = new DecibelRange();

            range.ConfigureLineGainRange(true, 4.0f);

            Assert.Equal(-6.0, range.LowerLimitDecibels);
            Assert.Equal(24.0, range.UpperLimitDecibels);
        }

        [Fact]
        public void GainParametersStartInsideTheRangesTheirChannelsConfigure()
        {
            var micGain = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGain);
            var lineGain = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.LineGain);
            var micPoint = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGainCompensationPoint);
            var trim = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGainCompensatingTrim);
            var configuredMic = new DecibelRange();
            var configuredLine = new DecibelRange();
            configuredMic.ConfigureMicGainRange(false, 0.0f);
            configuredLine.ConfigureLineGainRange(false, 0.0f);

            Assert.Equal(configuredMic.LowerLimitDecibels, micGain.BuildRange().LowerLimitDecibels);
            Assert.Equal(configuredMic.UpperLimitDecibels, micGain.BuildRange().UpperLimitDecibels);
            Assert.Equal(configuredLine.LowerLimitDecibels, lineGain.BuildRange().LowerLimitDecibels);
            Assert.Equal(configuredLine.UpperLimitDecibels, lineGain.BuildRange().UpperLimitDecibels);
            Assert.Equal(35.0f, micGain.InitialValue);
            Assert.Equal(0.0f, lineGain.InitialValue);
            Assert.Equal(25.0f, micPoint.InitialValue);
            Assert.Equal(-100.0, trim.BuildRange().LowerLimitDecibels);
            Assert.Equal(100.0, trim.BuildRange().UpperLimitDecibels);
            Assert.Null(trim.InitialValue);
        }

        [Fact]
        public void IntegerSetsOfferTheOperatingLevelsAndThePadAmountWithDefaultsInTheSet()
        {
            var levels = On<DeviceParameterId, IntegerSetAttribute>(DeviceParameterId.OperatingLevel);
            var pad = On<AnalogueInputParameterId, IntegerSetAttribute>(AnalogueInputParameterId.PadAmount);

            Assert.Equal(OperatingLevels.Values, levels.Ints);
            Assert.Equal(OperatingLevels.DefaultValue, levels.DefaultInt);
            Assert.Equal(new[] { 20 }, pad.Ints);
            Assert.Equal(20, pad.DefaultInt);
        }

        [Fact]
        public void GainCompensationResettersNameTheirGainAndPointAndTheTrimNullOffset()
        {
            var mic = On<AnalogueInputParameterId, GainCompensationResetterAttribute>(AnalogueInputParameterId.ResetMicGainCompensation)
                as ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>;
            var line = On<AnalogueInputParameterId, GainCompensationResetterAttribute>(AnalogueInputParameterId.ResetLineGainCompensation)
                as ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>;
            var micTrimOffset = On<AnalogueInputParameterId, GainCompensationNullOffsetAttribute>(AnalogueInputParameterId.MicGainCompensatingTrim);

            Assert.Equal(AnalogueInputParameterId.MicGain, mic.CompensatedGainParameterId);
            Assert.Equal(AnalogueInputParameterId.MicGainCompensationPoint, mic.CompensationPointParameterId);
            Assert.Equal(micTrimOffset.DefaultNullOffset, mic.DefaultNullOffset);
            Assert.Equal(AnalogueInputParameterId.LineGain, line.CompensatedGainParameterId);
            Assert.Equal(AnalogueInputParameterId.LineGainCompensationPoint, line.CompensationPointParameterId);
            Assert.Equal(0.0f, line.DefaultNullOffset);
        }

        [Fact]
        public void DeviceContractsListTheVersionHistoryThatTheFeatureTagsAddTo()
        {
            var contracts = new StageBoxDeviceContractsAttribute().Versions;
            VersionActionAttribute[] tags =
            {
                new VersionOneStageBoxFeatureAttribute(),
                new VersionOnePointOneStageBoxFeatureAttribute(),
                new VersionTwoPointZeroStageBoxFeatureAttribute(),
            };

            Assert.Equal(new[] { ContractVersions.PreContractsImplicitVersion, ContractVersions.VersionOnePointZero,
                ContractVersions.VersionOnePointOne, ContractVersions.VersionTwoPointZero }, contracts);
            Assert.Equal(contracts.Skip(1), tags.Select(tag => tag.Version));
            Assert.All(tags, tag => Assert.Equal(VersionedAction.Add, tag.Action));
            Assert.Equal(VersionedAction.Deprecate, new DeprecatedInStageboxVersionOnePointZeroAttribute().Action);
        }
    }
}
