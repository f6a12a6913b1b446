using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.IO;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class AudioHelperTests
    {
        [Fact]
        public void AdatCarriesFewerChannelsAtHigherRates()
        {
            Assert.Equal(8, SampleRate.Rate48000.NumAdatChannels());
            Assert.Equal(4, SampleRate.Rate96000.NumAdatChannels());
            Assert.Equal(0, SampleRate.NoSampleRate.NumAdatChannels());
        }

        [Theory]
        [InlineData(44100, 8)]
        [InlineData(48000, 8)]
        [InlineData(88200, 4)]
        [InlineData(192000, 2)]
        [InlineData(384000, 0)]
        public void AdatChannelCountChangesAtTheRateLimits(double rate, int channels)
        {
            Assert.Equal(channels, AdatUtils.NumAdatChannels(rate));
        }

        [Fact]
        public void DigitalPairsAreNamedByTheirChannels()
        {
            Assert.Equal("5/6", RensaviaAudioHelpers.ConvertPairNumberToName(3));
            Assert.Equal(6, RensaviaAudioHelpers.GetMonoChannelNumber(3, 2));
            Assert.Equal("R", RensaviaAudioHelpers.ConvertNumberInPairToName(2));
        }

        [Fact]
        public void OddChannelsAreLeftAndEvenRight()
        {
            Assert.Equal(RensaviaAudioHelpers.RensaviaChannel.Left, RensaviaAudioHelpers.GetRensaviaChannelByParity(5));
            Assert.Equal(RensaviaAudioHelpers.RensaviaChannel.Right, RensaviaAudioHelpers.GetRensaviaChannelByParity(6));
            Assert.Equal(RensaviaAudioHelpers.RensaviaChannel.None, RensaviaAudioHelpers.GetRensaviaChannelByParity(-1));
        }
    }
}
