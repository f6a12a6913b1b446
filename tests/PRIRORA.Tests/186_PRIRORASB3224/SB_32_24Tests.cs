using System;
using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using Xunit;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.Tests.SB_32_24
{
    public class SB_32_24Tests
    {
        [DeviceContracts]
        private class Driver
        {
        }

        private static TAttribute On<TEnum, TAttribute>(TEnum entry)
            where TEnum : struct
            where TAttribute : Attribute
        {
            return AttributeHelpers.GetFromEnumEntries<TEnum, TAttribute>()[entry];
        }

        [Fact]
        public void MicGainRangeIsTwoToFortySixDecibelsMovedByTheShift()
        {
            var range = new DecibelRange();

            range.ConfigureMicGainRange(true, -10.0f);

            Assert.Equal(-8.0, range.LowerLimitDecibels);
            Assert.Equal(36.0, range.UpperLimitDecibels);
        }

        [Fact]
        public void LineGainRangeIsMinusTwentyEightToSixDecibelsMovedByTheShift()
        {
            var range = new DecibelRange();

            range.ConfigureLineGainRange(false, 4.0f);

            Assert.Equal(-24.0, range.LowerLimitDecibels);
            Assert.Equal(10.0, range.UpperLimitDecibels);
        }

        [Fact]
        public void GainAndCompensationPointsStartInsideTheRangesTheirAnnotationsBuild()
        {
            var micGain = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGain);
            var micPoint = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGainCompensationPoint);
            var linePoint = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.LineGainCompensationPoint);
            var trim = On<AnalogueInputParameterId, DecibelRangeAttribute>(AnalogueInputParameterId.MicGainCompensatingTrim).BuildRange();
            var configured = new DecibelRange();
            configured.ConfigureMicGainRange(false, 0.0f);

            Assert.Equal(configured.LowerLimitDecibels, micGain.BuildRange().LowerLimitDecibels);
            Assert.Equal(configured.UpperLimitDecibels, micGain.BuildRange().UpperLimitDecibels);
            Assert.Equal(35.0f, micGain.InitialValue);
            Assert.Equal(25.0f, micPoint.InitialValue);
            Assert.InRange(micPoint.InitialValue.Value, micPoint.BuildRange().LowerLimitDecibels, micPoint.BuildRange().UpperLimitDecibels);
            Assert.Equal(-28.0, linePoint.BuildRange().LowerLimitDecibels);
            Assert.Equal(0.0f, linePoint.InitialValue);
            Assert.Equal(-100.0, trim.LowerLimitDecibels);
            Assert.Equal(100.0, trim.UpperLimitDecibels);
        }

        [Fact]
        public void IntegerSetsOfferTheOperatingLevelsAndThePadAmountWithDefaultsInTheSet()
        {
            var levels = On<DeviceParameterId, IntegerSetAttribute>(DeviceParameterId.OperatingLevel);
            var pad = On<AnalogueInputParameterId, IntegerSetAttribute>(AnalogueInputParameterId.PadAmount);

            Assert.Equal(OperatingLevels.Values, levels.Ints);
            Assert.Equal(OperatingLevels.DefaultValue, levels.DefaultInt);
            Assert.Equal(OperatingLevelsAttribute.Levels, OperatingLevels.Values);
            Assert.Equal(new[] { 30 }, pad.Ints);
            Assert.Equal(30, pad.DefaultInt);
        }

        [Fact]
        public void TheDriverSupportsThreeContractsAndLaterFeaturesAreMissingFromEarlierOnes()
        {
            var supported = AttributeHelpers.GetValueFromAttribute<VersionsAttribute, Version[]>(new Driver(), a => a.Versions, null);
            var modules = VersioningExtensions.GetVersionedActionHistories<DanteModuleWithSrcParameterId>();
            var events = VersioningExtensions.GetVersionedActionHistories<DiagnosticEventParameterId>();

            Assert.Equal(new[] { new Version(1, 0), new Version(2, 0), new Version(3, 0) }, supported);
            Assert.True(modules[DanteModuleWithSrcParameterId.Fitted].ResolveVersion(new Version(1, 0)));
            Assert.False(modules[DanteModuleWithSrcParameterId.SrcEnabled].ResolveVersion(new Version(2, 0)));
            Assert.True(modules[DanteModuleWithSrcParameterId.SrcEnabled].ResolveVersion(new Version(3, 0)));
            Assert.False(events[DiagnosticEventParameterId.Count].ResolveVersion(new Version(1, 0)));
            Assert.True(events[DiagnosticEventParameterId.Count].ResolveVersion(new Version(2, 0)));
        }

        [Fact]
        public void GainCompensationResetsNameTheirGainAndPointWithTheTrimsNullOffset()
        {
            var resets = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>();
            ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId> mic = resets[AnalogueInputParameterId.ResetMicGainCompensation];
            ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId> line = resets[AnalogueInputParameterId.ResetLineGainCompensation];
            var trimOffsets = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationNullOffsetAttribute>();

            Assert.Equal(AnalogueInputParameterId.MicGain, mic.CompensatedGainParameterId);
            Assert.Equal(AnalogueInputParameterId.MicGainCompensationPoint, mic.CompensationPointParameterId);
            Assert.Equal(10.0f, mic.DefaultNullOffset);
            Assert.Equal(AnalogueInputParameterId.LineGain, line.CompensatedGainParameterId);
            Assert.Equal(AnalogueInputParameterId.LineGainCompensationPoint, line.CompensationPointParameterId);
            Assert.Equal(0.0f, line.DefaultNullOffset);
            Assert.Equal(mic.DefaultNullOffset, trimOffsets[AnalogueInputParameterId.MicGainCompensatingTrim].DefaultNullOffset);
            Assert.Null(trimOffsets[AnalogueInputParameterId.LineGainCompensatingTrim]);
        }

        [Fact]
        public void SwitchMacrosClearAttentionWithFalseAndRecalibrateWithTrue()
        {
            var macros = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, SwitchMacroAttribute>()
                .Where(entry => entry.Value != null).ToDictionary(entry => entry.Key, entry => entry.Value.MacroFireState);

            Assert.Equal(2, macros.Count);
            Assert.False(macros[DeviceParameterId.AttentionClearAll]);
            Assert.True(macros[DeviceParameterId.RecalibrateAll]);
        }

        [Fact]
        public void ChannelOwnershipMacrosAndGatingFallOnTheEntriesTheDriverReads()
        {
            var channelMacros = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null).Select(entry => entry.Key).OrderBy(id => id).ToArray();

            Assert.Equal(new[] { DeviceParameterId.OwnAllUnownedChannels, DeviceParameterId.OwnOrTakeAllChannels, DeviceParameterId.ReleaseAllOwnedChannels }, channelMacros);
            Assert.NotNull(On<DeviceParameterId, SubjectToOwnershipAttribute>(DeviceParameterId.DeviceReset));
            Assert.NotNull(On<AnalogueInputParameterId, SubjectToOwnershipAttribute>(AnalogueInputParameterId.Mute));
            Assert.Null(On<AnalogueOutputParameterId, SubjectToOwnershipAttribute>(AnalogueOutputParameterId.Mute));
        }

        [Fact]
        public void TheCompensatedInputViewSharesTheMainInputsProtocolParameters()
        {
            var main = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, ParameterIdAttribute>();
            var compensated = AttributeHelpers.GetFromEnumEntries<CompensatedAnalogueInputParameterId, ParameterIdAttribute>();

            foreach (var entry in compensated.Where(e => e.Value != null))
            {
                var same = (AnalogueInputParameterId)Enum.Parse(typeof(AnalogueInputParameterId), entry.Key.ToString());
                Assert.Equal(main[same].ParameterId, entry.Value.ParameterId);
            }
            Assert.Equal(ParameterId.AdcClip, main[AnalogueInputParameterId.UncompensatedSignalClipFlag].ParameterId);
            Assert.Equal(ParameterId.CompensatedInputClip, main[AnalogueInputParameterId.CompensatedSignalClipFlag].ParameterId);
        }
    }
}
