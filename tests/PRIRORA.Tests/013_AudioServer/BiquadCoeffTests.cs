using PRIRORA.AudioServer.ProcessingBlockLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's second part: the biquad filter coefficients (on 014's processing block
    /// utilities), from a pole/zero description and by filter mode.
    /// </summary>
    public class BiquadCoeffTests
    {
        /// <summary>The filter's response at DC: E (1 + A + B) / (1 - C - D).</summary>
        private static double DcGain(BiquadCoeffs c) => c.CoeffE * (1 + c.CoeffA + c.CoeffB) / (1 - c.CoeffC - c.CoeffD);

        [Fact]
        public void APoleZeroFilterIsNormalisedToUnityGainAtDc()
        {
            var poleZero = new BiquadPoleZero();
            poleZero.SetPole(0.3, 0.4);
            poleZero.SetZero(0.1, 0.2);

            poleZero.NumPoleZeroPairs = 2;
            var pair = BiquadCoeffCalculator.GetCoeffsFromPoleZero(poleZero);
            Assert.NotEqual(0, pair.CoeffD);
            Assert.Equal(1, DcGain(pair), 9);

            poleZero.NumPoleZeroPairs = 1;
            var single = BiquadCoeffCalculator.GetCoeffsFromPoleZero(poleZero);
            Assert.Equal(0, single.CoeffB);
            Assert.Equal(1, DcGain(single), 9);
        }

        [Fact]
        public void AFlatOrUnknownModeGivesAPassThroughFilter()
        {
            foreach (var mode in new[] { BiquadMode.Flat, (BiquadMode)999 })
            {
                var coeffs = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(mode, 1000, 6, 1));
                Assert.Equal(new double[] { 0, 0, 0, 0, 1 }, new[] { coeffs.CoeffA, coeffs.CoeffB, coeffs.CoeffC, coeffs.CoeffD, coeffs.CoeffE });
            }
        }
    }
}
