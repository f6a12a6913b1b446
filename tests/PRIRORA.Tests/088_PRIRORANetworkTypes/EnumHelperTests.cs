using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.NetworkTypes
{
    public class EnumHelperTests
    {
        [Theory]
        [InlineData(TfAnalyserFftLength.Fft512, false)]
        [InlineData(TfAnalyserFftLength.Fft1K, true)]
        [InlineData(TfAnalyserFftLength.Fft256K, true)]
        [InlineData(TfAnalyserFftLength.Fft512K, false)]
        public void Only_ir_fft_lengths_from_1k_to_256k_are_permitted(TfAnalyserFftLength length, bool permitted)
        {
            Assert.Equal(permitted, length.IsPermittedIrFftLength());
        }

        [Fact]
        public void Ambisonics_order_and_centre_channel_follow_the_format()
        {
            Assert.Equal(1, AmbisonicsOrder.First.ToIntOrder());
            Assert.Equal(2, AmbisonicsOrder.Second.ToIntOrder());
            Assert.False(AmbisonicsDecoderMultiSpeakerFormat.Standard40.HasCentreChannel());
            Assert.False(AmbisonicsDecoderMultiSpeakerFormat.Standard404.HasCentreChannel());
            Assert.True(AmbisonicsDecoderMultiSpeakerFormat.Standard51.HasCentreChannel());
        }

        [Fact]
        public void Product_family_regularities_are_told_apart_by_their_numeric_value()
        {
            Assert.True(AssignerRegularity.PerPrirora18AdatOutput.IsPrirora18Regularity());
            Assert.False(AssignerRegularity.PerPrirora18AdatOutput.IsPrirora12Regularity());
            Assert.True(AssignerRegularity.PerPrirora12AflBus.IsPrirora12Regularity());
            Assert.False(AssignerRegularity.PerChan.IsPrirora12Regularity());
            Assert.False(AssignerRegularity.PerChan.IsPrirora18Regularity());
        }

        [Fact]
        public void Unban_has_its_own_label_and_other_commands_show_their_name()
        {
            Assert.Equal("Un-ban", ClientConnectionCommand.Unban.UserDescription());
            Assert.Equal("Disconnect", ClientConnectionCommand.Disconnect.UserDescription());
        }
    }
}
