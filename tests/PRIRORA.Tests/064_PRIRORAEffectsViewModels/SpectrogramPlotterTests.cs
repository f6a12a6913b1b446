using System;
using System.Collections.Generic;
using PRIRORA.Effects.ViewModels.Tools;
using Xunit;

namespace PRIRORA.Tests.Effects.ViewModels
{
    /// <summary>
    /// The spectrogram plotter draws the FFT analyser's history as rows, one per time resolution
    /// step, and draws it all again in another display's values.
    /// </summary>
    [Collection("Before type scans")]
    public class SpectrogramPlotterTests
    {
        private sealed class RecordingPlot : IPlotsSpectrogram
        {
            public readonly List<Tuple<int, double[], bool>> Rows = new List<Tuple<int, double[], bool>>();
            public int Clears;

            public void DrawRows(int numRows, double[] dbVals, bool restoring) => Rows.Add(Tuple.Create(numRows, dbVals, restoring));
            public void ClearPlot() => Clears++;
            public bool IsAbleToPlot() => true;
        }

        [Fact]
        public void HistoryIsDrawnAsRowsOfTheTimeResolutionAndRedrawnForAnotherDisplay()
        {
            var plot = new RecordingPlot();
            var plotter = new SpectrogramPlotter(plot);
            var history = new FftAnalyserHistory(TimeSpan.FromSeconds(10));
            plotter.SetTimeResolution(TimeSpan.FromMilliseconds(100));
            plotter.SetHistory(history);

            var yearZero = new DateTime(2026, 1, 1);
            var values = new FftAnalyserValues();
            values.GetDbValues(FftAnalyserDisplay.CentreLeft)[5] = -20.0;
            history.WriteToHistory(values, yearZero.AddMilliseconds(250), yearZero);
            history.WriteToHistory(values, yearZero.AddMilliseconds(300), yearZero);

            Assert.Equal(2, plot.Rows.Count);
            Assert.Equal(2, plot.Rows[0].Item1);
            Assert.Equal(-20.0, plot.Rows[0].Item2[5]);
            Assert.False(plot.Rows[0].Item3);
            Assert.Equal(1, plot.Rows[1].Item1); // the 50 ms left over and the next 50 ms make a row

            int clears = plot.Clears;
            plot.Rows.Clear();
            plotter.SetDisplay(FftAnalyserDisplay.Right);

            Assert.Equal(clears + 1, plot.Clears);
            Assert.Equal(new[] { 2, 1 }, plot.Rows.ConvertAll(r => r.Item1));
            Assert.All(plot.Rows, r => Assert.True(r.Item3));
            Assert.Equal(double.NegativeInfinity, plot.Rows[0].Item2[5]);
        }
    }
}
