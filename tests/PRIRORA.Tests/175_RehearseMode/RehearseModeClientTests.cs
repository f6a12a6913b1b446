using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// The record channels a rehearse mode client offers at the console's sample rate, which size the
    /// recorders' channel blocks.
    /// </summary>
    public class RehearseModeClientTests
    {
        [Fact]
        public void The_record_channels_follow_the_sample_rate()
        {
            Assert.Equal(64, RehearseModeClient.ConvertSampleRateToChannelCount(SampleRate.Rate48000));
            Assert.Equal(32, RehearseModeClient.ConvertSampleRateToChannelCount(SampleRate.Rate96000));
            Assert.Equal(0, RehearseModeClient.ConvertSampleRateToChannelCount(SampleRate.NoSampleRate));
        }
    }
}
