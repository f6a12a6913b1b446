using PRIRORA.IODevice.Behaviours;
using PRIRORA.UtilsLib;
using PRIRORA.VelneVio;
using Xunit;

namespace PRIRORA.Tests.VelneVio
{
    public class VelneVioTests
    {
        [Fact]
        public void MicInputsSendIndexedGainAndPhantomPowerOnAZeroToFiftyOneDecibelRange()
        {
            var names = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, SerialParameterNameAttribute>();
            var gain = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, DecibelRangeAttribute>()[AnalogueInputParameterId.MicGain];
            var phantom = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, StringBoolStateValuesAttribute>()[AnalogueInputParameterId.PhantomPower];

            Assert.Equal("3 AUDIO_GAIN", names[AnalogueInputParameterId.MicGain].GetParameterName(3));
            Assert.Equal("4 PHANTOM_PWR_ENABLE", names[AnalogueInputParameterId.PhantomPower].GetParameterName(4));
            Assert.Null(names[AnalogueInputParameterId.Name]);
            Assert.Equal(0.0, gain.BuildRange().LowerLimitDecibels);
            Assert.Equal(51.0, gain.BuildRange().UpperLimitDecibels);
            Assert.Equal(24.0f, gain.InitialValue);
            Assert.Equal("on", phantom.TrueValue);
            Assert.Equal("off", phantom.FalseValue);
        }
    }
}
