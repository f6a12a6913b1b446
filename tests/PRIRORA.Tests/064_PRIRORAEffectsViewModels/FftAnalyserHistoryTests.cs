using System;
using PRIRORA.Effects.ViewModels.Tools;
using Xunit;

namespace PRIRORA.Tests.Effects.ViewModels
{
    /// <summary>
    /// The FFT analyser's history keeps the spectra of its time span, oldest first, and starts
    /// again on a new year zero.
    /// </summary>
    public class FftAnalyserHistoryTests
    {
        [Fact]
        public void OldestSpectraGoPastTheLengthAndANewYearZeroStartsAgain()
        {
            var history = new FftAnalyserHistory(TimeSpan.FromSeconds(10));
            var yearZero = new DateTime(2026, 1, 1);
            int cleared = 0;
            history.Cleared += () => cleared++;

            var values = new FftAnalyserValues();
            for (int i = 1; i <= 3; i++)
            {
                values.GetDbValues(FftAnalyserDisplay.Right)[0] = -i;
                history.WriteToHistory(values, yearZero.AddSeconds(4 * i), yearZero);
            }

            Assert.Equal(new[] { -2.0, -3.0 }, Array.ConvertAll(history.Values, v => v.Values.GetDbValues(FftAnalyserDisplay.Right)[0]));

            var nextYearZero = yearZero.AddSeconds(11); // before the newest spectrum (12 s): another series
            history.WriteToHistory(values, nextYearZero.AddSeconds(2), nextYearZero);

            Assert.Equal(1, cleared);
            Assert.Single(history.Values);
            Assert.Equal(TimeSpan.FromSeconds(2), history.MostRecentValues.Interval);
        }
    }
}
