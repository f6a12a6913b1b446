using PRIRORA.UIConfig;
using Xunit;

namespace PRIRORA.Tests.UIConfig
{
    public class UISizesTests
    {
        [Fact]
        public void ASurfaceStripIsFoundOnItsScreenAndBack()
        {
            int screen;
            int screenStrip = UISizes.SurfaceStripToScreenStrip(14, out screen);

            Assert.Equal(2, screenStrip);
            Assert.Equal(2, screen);
            Assert.Equal(14, UISizes.ScreenStripToSurfaceStrip(screenStrip, screen));
        }

        [Theory]
        [InlineData(1, 1, 1)]
        [InlineData(12, 12, 1)]
        [InlineData(13, 1, 2)]
        [InlineData(24, 12, 2)]
        public void EachScreenHoldsOneBankOfStrips(int surfaceStrip, int expectedStrip, int expectedScreen)
        {
            int screen;
            Assert.Equal(expectedStrip, UISizes.SurfaceStripToScreenStrip(surfaceStrip, out screen));
            Assert.Equal(expectedScreen, screen);
        }

        [Fact]
        public void AFunctionPanelGroupHasTenControlsWithoutTheOptionalOnes()
        {
            // Neither encoder-press labels nor backstop PFL is an option of this build.
            Assert.Equal(10, UISizes.FunctionPanelGroupSize);
            Assert.Equal(UISizes.FunctionPanelGroupSize, ServerTypeServerLayout.firstName);
            Assert.Equal(1, UISizes.MaxChannelViews);
        }
    }
}
