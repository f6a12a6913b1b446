using PRIRORA.ANI22;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ANI22
{
    public class ANI22Tests
    {
        [Fact]
        public void MicInputsSendIndexedGainAndPhantomPowerOnAZeroToFiftyOneDecibelRange()
        {
            var names = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, SerialParameterNameAttribute>();
            var gain = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, DecibelRangeAttribute>()[AnalogueInputParameterId.MicGain];
            var phantom = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, StringBoolStateValuesAttribute>()[AnalogueInputParameterId.PhantomPower];

            Assert.Equal("2 AUDIO_GAIN", names[AnalogueInputParameterId.MicGain].GetParameterName(2));
            Assert.Equal("1 PHANTOM_PWR_ENABLE", names[AnalogueInputParameterId.PhantomPower].GetParameterName(1));
            Assert.Equal(0.0, gain.BuildRange().LowerLimitDecibels);
            Assert.Equal(51.0, gain.BuildRange().UpperLimitDecibels);
            Assert.Equal(24.0f, gain.InitialValue);
            Assert.Equal("on", phantom.TrueValue);
            Assert.Equal("off", phantom.FalseValue);
        }
    }
}
