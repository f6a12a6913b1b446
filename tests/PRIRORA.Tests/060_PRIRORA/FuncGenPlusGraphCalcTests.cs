using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class FuncGenPlusGraphCalcTests
    {
        [Fact]
        public void BandPassedPinkNoiseIsDrawnAtItsGainInsideTheBandOnly()
        {
            var calc = new FuncGenPlusGraphCalc(5, 20, 20000, -60, 0);
            var changes = 0;
            calc.GraphChanged += (sender, e) => changes++;

            calc.FunctionType = GeneratorFunction.GeneratePinkNoise;
            calc.GainDb = -30;
            calc.BandPassBandwidthOct = 2;
            calc.BandPassCentreFreqHz = 1000;
            calc.BandPassInState = true;
            bool fillable;
            var values = calc.GetPlotValues(out fillable);

            Assert.Equal(new[] { -1.0, -1.0, 0.5, -1.0, -1.0 }, values);
            Assert.True(fillable);
            Assert.Equal(5, changes);

            calc.FunctionType = GeneratorFunction.GenerateWhiteNoise;
            calc.GetPlotValues(out fillable);
            Assert.False(fillable);
        }
    }
}
