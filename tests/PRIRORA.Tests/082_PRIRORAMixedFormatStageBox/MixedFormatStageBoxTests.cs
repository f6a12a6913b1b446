using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using Xunit;

namespace PRIRORA.Tests.MixedFormatStageBox
{
    public class MixedFormatStageBoxTests
    {
        private static TAttribute On<TEnum, TAttribute>(TEnum entry)
            where TEnum : struct
            where TAttribute : System.Attribute
        {
            return AttributeHelpers.GetFromEnumEntries<TEnum, TAttribute>()[entry];
        }

        [Fact]
        public void MicGainRangeIsTwoToFortySixDecibelsMovedByTheShift()
        {
            var range = new DecibelRange();

            range.ConfigureMicGainRange(false, MicGain.PadAmountDecibels);

            Assert.Equal(-28.0, range.LowerLimitDecibels);
            Assert.Equal(16.0, range.UpperLimitDecibels);
        }

        [Fact]
        public void LineGainRangeIsMinusTwentyEightToSixDecibelsMovedByTheShift()
        {
            var range = new DecibelRange();

            range.ConfigureLineGainRange(true, 4.0f);

            Assert.Equal(-24.0, range.LowerLimitDecibels);
            Assert.Equal(10.0, range.UpperLimitDecibels);
        }

        [Fact]
        public void GainParametersStartInsideTheUnshiftedRangeTheirChannelsConfigure()
        {
            DecibelRangeAttribute[] attributes =
            {
                On<AnalogueInputWithMicParameterId, DecibelRangeAttribute>(AnalogueInputWithMicParameterId.MicGain),
                On<AnalogueInputWithLineGainParameterId, DecibelRangeAttribute>(AnalogueInputWithLineGainParameterId.LineGain),
            };
            var configured = new[] { new DecibelRange(), new DecibelRange() };
            configured[0].ConfigureMicGainRange(false, 0.0f);
            configured[1].ConfigureLineGainRange(false, 0.0f);

            for (int i = 0; i < attributes.Length; i++)
            {
                var built = attributes[i].BuildRange();
                Assert.Equal(configured[i].LowerLimitDecibels, built.LowerLimitDecibels);
                Assert.Equal(configured[i].UpperLimitDecibels, built.UpperLimitDecibels);
                Assert.InRange(attributes[i].InitialValue.Value, built.LowerLimitDecibels, built.UpperLimitDecibels);
                Assert.NotSame(built, attributes[i].BuildRange());
            }
        }

        [Fact]
        public void IntegerSetsOfferTheOperatingLevelsAndThePadAmountWithDefaultsInTheSet()
        {
            var levels = On<DeviceParameterId, IntegerSetAttribute>(DeviceParameterId.OperatingLevel);
            var pad = On<AnalogueInputWithMicParameterId, IntegerSetAttribute>(AnalogueInputWithMicParameterId.PadAmount);

            Assert.Equal(OperatingLevels.Values, levels.Ints);
            Assert.Equal(OperatingLevels.DefaultValue, levels.DefaultInt);
            Assert.Contains(levels.DefaultInt.Value, levels.Ints);
            Assert.Equal(new[] { 30 }, pad.Ints);
            Assert.Equal(30, pad.DefaultInt);
        }

        [Fact]
        public void OwnershipMacrosSplitIntoChannelAndGpoMacrosAndResetIsSubjectToOwnership()
        {
            var channelMacros = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();
            var gpoMacros = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();

            Assert.Equal(new[] { DeviceParameterId.OwnAllUnownedChannels, DeviceParameterId.OwnOrTakeAllChannels, DeviceParameterId.ReleaseAllOwnedChannels }, channelMacros.OrderBy(id => id).ToArray());
            Assert.Equal(new[] { DeviceParameterId.OwnAllUnownedGpos, DeviceParameterId.OwnOrTakeAllGpos, DeviceParameterId.ReleaseAllOwnedGpos }, gpoMacros.OrderBy(id => id).ToArray());
            Assert.NotNull(On<DeviceParameterId, SubjectToOwnershipAttribute>(DeviceParameterId.DeviceReset));
            Assert.Null(On<DeviceParameterId, SubjectToOwnershipAttribute>(DeviceParameterId.OwnerName));
        }
    }
}
