using System;

namespace PRIRORA.Effects.ViewModels.Tools
{
    /// <summary>
    /// Turns the FFT analyser's history into spectrogram rows: each row stands for one time
    /// resolution step, in the colours of the chosen display. New spectra are drawn as they are
    /// written; the whole history is drawn again when the history, the display or the resolution
    /// changes, and the plot is cleared when the history is.
    /// </summary>
    public class SpectrogramPlotter
    {
        private readonly IPlotsSpectrogram plot;
        private FftAnalyserHistory history;
        private FftAnalyserDisplay display;
        private TimeSpan timeResolution = FftAnalyserViewModel.HistoryLength;

        /// <summary>Time written since the last row, not yet a whole row.</summary>
        private long pendingTicks;

        /// <summary>The spectrum of the time pending.</summary>
        private FftAnalyserValues pendingValues;

        public SpectrogramPlotter(IPlotsSpectrogram plot)
        {
            this.plot = plot;
        }

        /// <summary>The time one row stands for.</summary>
        public TimeSpan TimeResolution
        {
            get { return timeResolution; }
        }

        public void SetHistory(FftAnalyserHistory newHistory)
        {
            if (history == newHistory)
            {
                return;
            }

            if (history != null)
            {
                history.NewValuesWritten -= OnNewValuesWritten;
                history.Cleared -= OnHistoryCleared;
            }

            history = newHistory;

            if (history != null)
            {
                history.NewValuesWritten += OnNewValuesWritten;
                history.Cleared += OnHistoryCleared;
            }

            ReloadEntireHistory();
        }

        public void SetDisplay(FftAnalyserDisplay newDisplay)
        {
            if (display != newDisplay)
            {
                display = newDisplay;
                ReloadEntireHistory();
            }
        }

        public void SetTimeResolution(TimeSpan resolution)
        {
            if (timeResolution != resolution)
            {
                timeResolution = resolution;
                ReloadEntireHistory();
            }
        }

        /// <summary>
        /// The series has ended: the time pending is drawn as a row of its own, so the next series
        /// starts on a new row.
        /// </summary>
        public void FinaliseCurrentSeries()
        {
            if (pendingValues != null && pendingTicks > 0 && plot.IsAbleToPlot())
            {
                plot.DrawRows(1, pendingValues.GetDbValues(display), false);
            }

            pendingTicks = 0;
            pendingValues = null;
        }

        /// <summary>Clears the plot and draws every spectrum of the history again, oldest first.</summary>
        public void ReloadEntireHistory()
        {
            plot.ClearPlot();
            pendingTicks = 0;
            pendingValues = null;

            if (history == null || !plot.IsAbleToPlot())
            {
                return;
            }

            foreach (var timedValues in history.Values)
            {
                AddValues(timedValues.Values, timedValues.Interval, true);
            }
        }

        private void OnNewValuesWritten(FftAnalyserValues values)
        {
            var mostRecent = history?.MostRecentValues;
            if (mostRecent != null && plot.IsAbleToPlot())
            {
                AddValues(values, mostRecent.Interval, false);
            }
        }

        private void OnHistoryCleared()
        {
            plot.ClearPlot();
            pendingTicks = 0;
            pendingValues = null;
        }

        /// <summary>
        /// Adds a spectrum that stands for the given time: as many whole rows as the pending time
        /// now fills are drawn with it, and the rest waits for the next spectrum.
        /// </summary>
        private void AddValues(FftAnalyserValues values, TimeSpan interval, bool restoring)
        {
            pendingTicks += interval.Ticks;
            pendingValues = values;

            long resolutionTicks = timeResolution.Ticks > 0 ? timeResolution.Ticks : 1;
            int numRows = (int)(pendingTicks / resolutionTicks);
            if (numRows > 0)
            {
                plot.DrawRows(numRows, values.GetDbValues(display), restoring);
                pendingTicks -= numRows * resolutionTicks;
            }
        }
    }
}
