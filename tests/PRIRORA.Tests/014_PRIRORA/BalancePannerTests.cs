using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The balance panner (014): a source folded onto the destination's front row picks up the folddown trims of its
    /// own format.
    /// </summary>
    public class BalancePannerTests
    {
        public BalancePannerTests()
        {
            EarlyStaticConstruction.ConstructThem();
        }

        private static double LeftOntoStereoLeft(string sourceFormat)
        {
            var panner = new BalancePanner(false);
            panner.SetSourceFormatComponents(Format.GetAllFormats().Single(f => f.DisplayName == sourceFormat).FormatComponents);
            return panner.GetPanningGain(StandardFormats.StereoFormat.FormatComponents[0], 0);
        }

        [Fact]
        public void ASubDoesNotMakeTheSourceFormatHigh()
        {
            // 5.1 is 4.0 plus a centre and a sub, all on one layer: its left leg takes the same trims as 4.0's.
            Assert.Equal(LeftOntoStereoLeft("4.0"), LeftOntoStereoLeft("5.1"), 6);
        }
    }
}
