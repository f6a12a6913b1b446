/*
 * Turns FFT analyser history into a spectrogram image for the tablet. A SpectrogramPlotter is
 * handed this object as IPlotsSpectrogram, and DrawRows colours dB values through the current heat
 * map into RGB byte rows for the view. The analyser's events feed the plotter finished series,
 * history and display mode. GraphHeight sets both the colour key and the plotter's time per row,
 * and UpdateColumnWidths sizes one column per visible FFT slot. Setup order matters: the key needs
 * the heat map, and the heat map needs the display mode.
 */
using System;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletSpectrogramVm : UIFramework.ViewModel, IPlotsSpectrogram
    {
        private readonly TabletFftAnalyserViewModel m_fftAnalyserVm; // not used for refreshing
        private readonly SpectrogramPlotter m_plotter;

        private HeatMap m_heatMap;
        private FftAnalyserDisplay m_display;
        private bool m_plotsRightSource;

        // NumPixelsPerRow must be 1, 2, or a devisor of the number of FFT bins/size.
        // Currently, this needs to be fixed at 1 as this code doesn't calculate the weighted average of pixels.
        // The current code will leave weird holes in the plot if numPixelsPerRow is > 1
        private const int NumPixelsPerRow = 1;

        /// <summary>
        /// Sized for 320 columns; UpdateColumnWidths writes at each visible slot index, so
        /// LastVisibleSlot must stay below 320.
        /// </summary>
        private double[] m_normColWidths = new double[320];
        public bool PlotsRightSource
        {
            get { return m_plotsRightSource; }
            set
            {
                m_plotsRightSource = value;
                OnPropertyChanged("PlotsRightSource");
                UpdateDisplayMode(null, null);
            }
        }

        public double[] ColWidths
        {
            get { return m_normColWidths; }
            private set
            {
                m_normColWidths = value;
                OnPropertyChanged("ColWidths");
            }
        }

        private byte[] m_rowValues;
        public byte[] RowValues
        {
            get { return m_rowValues; }
            private set
            {
                m_rowValues = value;
                OnPropertyChanged("RowValues");
            }
        }

        private byte[] m_keyValues;
        public byte[] KeyValues
        {
            get { return m_keyValues; }
            private set
            {
                m_keyValues = value;
                OnPropertyChanged("KeyValues");
            }
        }

        private int m_graphHeight;
        public int GraphHeight
        {
            get { return m_graphHeight; }
            set
            {
                m_graphHeight = value;
                // The row count is recomputed before the notice, so a height change rebuilds the
                // key and the plotter's time resolution.
                ConfigureUpdateRate();
                OnPropertyChanged("GraphHeight");
            }
        }

        private bool m_toggleClearPlot;
        /// <summary>
        /// ClearPlot flips this, so each call produces a change notice whatever the current value
        /// is.
        /// </summary>
        public bool ToggleClearPlot
        {
            get { return m_toggleClearPlot; }
            set
            {
                m_toggleClearPlot = value;
                OnPropertyChanged("ToggleClearPlot");
            }
        }

        private double m_minDbs;
        public double MinDbs
        {
            get { return m_minDbs; }
            set
            {
                m_minDbs = value;
                OnPropertyChanged("MinDbs");
            }
        }

        private double m_maxDbs;
        public double MaxDbs
        {
            get { return m_maxDbs; }
            set
            {
                m_maxDbs = value;
                OnPropertyChanged("MaxDbs");
            }
        }

        public TabletSpectrogramVm(TabletFftAnalyserViewModel fftAnalyserVm)
        {
            PriroraAssert.Assert(fftAnalyserVm != null);

            m_fftAnalyserVm = fftAnalyserVm;
            m_plotter = new SpectrogramPlotter(this);
            m_plotter.SetDisplay(m_display);

            // Set up plot updates and display mode that can happen based on new Live data
            if (m_fftAnalyserVm != null)
            {
                // Finished series go straight to the plotter, while history and difference changes
                // are routed through this class.
                m_fftAnalyserVm.CurrentDataSeriesFinished += m_plotter.FinaliseCurrentSeries;
                m_fftAnalyserVm.HistoryChanged += UpdatePlotterHistory;
                m_fftAnalyserVm.Difference.BoolLedStateChanged += UpdateDisplayMode;
            }

            // Initialise remaining data structures
            UpdatePlotterHistory();
            // UpdateHeatMap must run before ConfigureUpdateRate, because a change in row count
            // calls UpdateKeyValues, which reads m_heatMap.
            UpdateHeatMap();
            ConfigureUpdateRate();
            UpdateDisplayMode(null, null);
        }

        private void UpdatePlotterHistory()
        {
            // With no analyser, the plotter receives a null history.
            m_plotter.SetHistory(m_fftAnalyserVm?.History);
        }

        /// <summary>
        /// Starts at 0, so while GraphHeight is 0, ConfigureUpdateRate changes nothing until a
        /// height is set.
        /// </summary>
        private int m_numRows;

        private void ConfigureUpdateRate()
        {
            var numRows = this.GraphHeight / NumPixelsPerRow;
            if (m_numRows != numRows)
            {
                m_numRows = numRows;
                UpdateKeyValues();
                // Spreads the full history over the rows: for example, a 10 s history over 200
                // rows gives 50 ms per row. A row count of 0 is treated as 1.
                m_plotter.SetTimeResolution(TimeSpan.FromTicks(FftAnalyserViewModel.HistoryLength.Ticks / (m_numRows == 0 ? 1 : m_numRows)));
            }
        }

        public void UpdateColumnWidths() // public to UI
        {
            // Each column border sits midway between neighbouring plot x positions, and the last
            // column takes what is left up to 1, so the widths sum to 1. With x positions 0, 0.2
            // and 0.6 the widths are 0.1, then 0.3, then 0.6.
            var x = 0.0;
            var lastPlot = m_fftAnalyserVm.GetXPlotValue(m_fftAnalyserVm.FirstVisibleSlot, 1);
            for (int i = m_fftAnalyserVm.FirstVisibleSlot; i <= m_fftAnalyserVm.LastVisibleSlot; ++i)
            {
                double newWidth;
                if (i < m_fftAnalyserVm.LastVisibleSlot)
                {
                    var newPlot = m_fftAnalyserVm.GetXPlotValue(i + 1, 1);
                    newWidth = 0.5 * (newPlot + lastPlot) - x;
                    lastPlot = newPlot;

                    x += newWidth;
                }
                else
                {
                    newWidth = 1 - x;
                }
                ColWidths[i] = newWidth;
            }
        }

        private void UpdateDisplayMode(object o, EventArgs e)
        {
            // Difference mode takes priority over the right source choice; otherwise the mode is
            // Right or CentreLeft.
            var displayMode = m_fftAnalyserVm.PlotSourceDifference ? FftAnalyserDisplay.RightLeftDifference : (PlotsRightSource ? FftAnalyserDisplay.Right : FftAnalyserDisplay.CentreLeft);
            // The heat map and plotter are updated only when the mode actually changes.
            if (m_display != displayMode)
            {
                m_display = displayMode;
                UpdateHeatMap();
                m_plotter.SetDisplay(displayMode);
            }
        }

        private void UpdateHeatMap()
        {
            m_heatMap = FftAnalyserViewModel.GetHeatMap(m_display);
            MinDbs = m_heatMap.MinValue;
            MaxDbs = m_heatMap.MaxValue;
            UpdateKeyValues();
        }

        private void UpdateKeyValues()
        {
            // Store lookup table with colours for each dB value for the key to display
            var pos = m_heatMap.MinValue;
            // One colour per pixel of height: for example, a -120 to 0 dB map over 240 pixels
            // steps 0.5 dB. With GraphHeight 0 the loop does not run and the key is empty.
            var stepSize = (m_heatMap.MaxValue - m_heatMap.MinValue) / this.GraphHeight;

            var colorArray = new byte[this.GraphHeight * 3];

            for (int i = 0; i < this.GraphHeight; ++i)
            {
                var c = m_heatMap.GetColour(pos);

                colorArray[i * 3 + 0] = c.R;
                colorArray[i * 3 + 1] = c.G;
                colorArray[i * 3 + 2] = c.B;

                pos += stepSize;
            }

            KeyValues = colorArray;
        }

        public void DrawRows(int numRows, double[] dbVals, bool restoring)
        {
            for (int idx = 0; idx < numRows; ++idx)
            {
                // Each row holds LastVisibleSlot minus FirstVisibleSlot colours, three bytes each,
                // read from dbVals starting at FirstVisibleSlot.
                var colorArray = new byte[(m_fftAnalyserVm.LastVisibleSlot - m_fftAnalyserVm.FirstVisibleSlot) * 3];

                for (int i = 0; i < m_fftAnalyserVm.LastVisibleSlot - m_fftAnalyserVm.FirstVisibleSlot; ++i)
                {
                    var c = m_heatMap.GetColour(dbVals[m_fftAnalyserVm.FirstVisibleSlot + i]);

                    colorArray[i * 3 + 0] = c.R;
                    colorArray[i * 3 + 1] = c.G;
                    colorArray[i * 3 + 2] = c.B;
                }

                // Each pass replaces RowValues, so the view gets one notice per requested row.
                RowValues = colorArray;
            }
        }

        public void ClearPlot()
        {
            ToggleClearPlot = !ToggleClearPlot;
        }

        public bool IsAbleToPlot()
        {
            // True only in spectrogram mode, and not when difference mode and the right source are
            // both selected.
            return ((m_fftAnalyserVm.PlotSourceDifference && PlotsRightSource == false)
                || m_fftAnalyserVm.PlotSourceDifference == false) && m_fftAnalyserVm.SpecgramMode.BoolLedState;
        }
    }
}
