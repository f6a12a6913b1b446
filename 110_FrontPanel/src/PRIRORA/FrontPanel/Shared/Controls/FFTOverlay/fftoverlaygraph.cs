/*
 * Draws one or two FFT curves as polylines over a shared graph area, reading raw DSP meter values
 * from MeterSlots. SourceInfoList picks the starting meter, and the two existence flags decide
 * which curves are drawn. Changing a flag or FftOvrlId redraws at once. After that, one static
 * DispatcherTimer shared by every instance redraws each loaded, visible graph on each tick. Each
 * curve's values are converted to decibels and mapped onto a fixed -60 to 0 dB vertical scale.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Controls.FFTOverlay
{
    /// <summary> Class FftOverlayGraph handles the display of FFT data, either
    /// from a single measurement source (e.g. the input data to a
    /// particular mixer) or its effects on two sets of input data </summary>
    public partial class FftOverlayGraph
    {

        /// <summary>
        /// Static, so all graphs share one timer. Each instance joins its Tick event only between
        /// Loaded and Unloaded.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Frozen in the static constructor, so the one instance can be shared by every graph and
        /// cannot be changed afterwards.
        /// </summary>
        public static readonly SolidColorBrush CentreLeftBrush;
        public static readonly SolidColorBrush RightBrush;

        private readonly Polyline[] m_plot;

        static FftOverlayGraph()
        {
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);

            s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
            s_refreshTimer.IsEnabled = true;


            CentreLeftBrush = new SolidColorBrush(Color.FromRgb(247, 59, 171));
            RightBrush = new SolidColorBrush(Color.FromRgb(0, 255, 255));

            CentreLeftBrush.Opacity = 0.5;
            RightBrush.Opacity = 0.5;
            CentreLeftBrush.Freeze();
            RightBrush.Freeze();
        }

        public FftOverlayGraph()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates LeftPlot and RightPlot. Index 0 is
            // the centre/left curve and index 1 the right curve, matching the plot argument of
            // UpdatePlot.
            m_plot = new[] { LeftPlot, RightPlot };
            InitialiseParameters();
            // Starts with the blank entry so that timer ticks before SourceInfoList is set still
            // have a meter to read.
            m_meter = MeterEntry.BlankMeterEntry;
        }

        private Polyline[] Plots
        {
            get { return m_plot; }
        }
        /// <summary>
        /// ActualHeight and ActualWidth are 0 until the grid has been laid out.
        /// </summary>
        private double GraphHeight
        {
            get { return InternalGrid.ActualHeight; }
        }
        private double GraphWidth
        {
            get { return InternalGrid.ActualWidth; }
        }

        #region Fields

        /// <summary>
        /// Any change calls ShowGraph, so toggling the flag adds or clears the curve straight away
        /// instead of waiting for the next tick.
        /// </summary>
        public static readonly DependencyProperty CentreLeftSourceExistsProperty =
            DependencyProperty.Register("CentreLeftSourceExists", typeof(bool), typeof(FftOverlayGraph),
                                        new PropertyMetadata(false, (d, e) => ((FftOverlayGraph)d).ShowGraph()));

        public bool CentreLeftSourceExists
        {
            get { return (bool)GetValue(CentreLeftSourceExistsProperty); }
            set { SetValue(CentreLeftSourceExistsProperty, value); }
        }

        public static readonly DependencyProperty RightSourceExistsProperty =
            DependencyProperty.Register("RightSourceExists", typeof(bool), typeof(FftOverlayGraph),
                                        new PropertyMetadata(false, (d, e) => ((FftOverlayGraph)d).ShowGraph()));

        public bool RightSourceExists
        {
            get { return (bool)GetValue(RightSourceExistsProperty); }
            set { SetValue(RightSourceExistsProperty, value); }
        }

        public static readonly DependencyProperty FftOvrlIdProperty =
            DependencyProperty.Register("FftOvrlId", typeof(int), typeof(FftOverlayGraph),
                                        new PropertyMetadata(0, (d, e) => ((FftOverlayGraph)d).ShowGraph()));
        public int FftOvrlId
        {
            get { return (int)GetValue(FftOvrlIdProperty); }
            set { SetValue(FftOvrlIdProperty, value); }
        }

        /// <summary>
        /// Changing the list only reselects the meter; the curves are redrawn on the next tick or
        /// property change.
        /// </summary>
        public static readonly DependencyProperty SourceInfoListProperty =
            DependencyProperty.Register("SourceInfoList", typeof(List<MeterGraphPrepareEventArgs.SourceInfo>),
                                        typeof(FftOverlayGraph), new PropertyMetadata(null, (d, e) => ((FftOverlayGraph)d).FindSourceMeter()));
        public List<MeterGraphPrepareEventArgs.SourceInfo> SourceInfoList
        {
            get { return (List<MeterGraphPrepareEventArgs.SourceInfo>)GetValue(SourceInfoListProperty); }
            set { SetValue(SourceInfoListProperty, value); }
        }

        #endregion Fields

        #region Methods

        /// <summary> Locates the source meter (the FFT data belonging to a single source)
        /// from the SourceInfoList property) </summary>
        private void FindSourceMeter()
        {
            // A null list leaves the current meter as it is. Only an empty list resets it to the
            // blank entry.
            if (SourceInfoList == null) { return; }

            if (SourceInfoList == null || SourceInfoList.Count == 0)
            {
                m_meter = MeterEntry.BlankMeterEntry;
                return;
            }

            // Only the first source is used; any later entries in the list are ignored.
            m_meter = SourceInfoList[0].FirstMeter;
        }


        private double m_yMax;
        private double m_yMin;
        private MeterEntry m_meter;

        private void InitialiseParameters()
        {
            m_yMin = -60;
            // Holds the span of the range (60), not an upper value, because GetPlotValue divides
            // by it.
            m_yMax = 0 - m_yMin;
        }

        private void ShowGraph()
        {
            if (CentreLeftSourceExists)
                UpdatePlot(0);
            else
                Plots[0].Points.Clear();

            if (RightSourceExists)
                UpdatePlot(1);
            else
                Plots[1].Points.Clear();
        }

        private double GetPlotValue(double value)
        {
            // Maps decibels to WPF y coordinates, where y grows downward. For example, with height
            // 200, 0 dB gives (1 - 60/60) * 200 = 0 (top), -30 dB gives 100, and -60 dB gives 200
            // (bottom).
            return (1 - (value - m_yMin) / m_yMax) * GraphHeight;
        }

        private void UpdatePlot(int plot)
        {
            Plots[plot].Points.Clear();


            // m_Meter tells us which meter slot to pull the data from. To graph the input, we 
            // need 'NumFppoVals' numbers starting at 'NumFppoVals' slots on from the starting meter
            // slot. We also need to check the identifying slot 600+ and see if meter values have been
            // destroyed. We should also check that the destructive updates are from the right source.

            int offset = (NumFppoVals) * plot;
            // The value at the meter's own slot and the one 639 slots on must both equal FftOvrlId
            // for the curve data to be used. If either differs, every point of this curve is
            // computed from 0.
            double actualValue = MeterSlots.GetRawDspMeterValueByIndex(m_meter.MeterNum, (int)m_meter.MeterType);
            double checkValue = MeterSlots.GetRawDspMeterValueByIndex(m_meter.MeterNum + 639, (int)m_meter.MeterType);
            bool isNotDestructiveCharacteristic = actualValue == checkValue && checkValue == FftOvrlId;

            // Curve 0 reads from MeterNum + i and curve 1 from MeterNum + NumFppoVals + i, so the
            // two curves use adjacent blocks of slots.
            for (int i = FirstPlotSlot; i <= LastPlotSlot; i++)
            {
                double data = isNotDestructiveCharacteristic ? MeterSlots.GetRawDspMeterValueByIndex(m_meter.MeterNum + offset + i, (int)m_meter.MeterType) : 0;
                // Converts the raw amplitude to decibels, so 1.0 gives 0 dB and 0.001 gives -60
                // dB.
                double dbValue = 20d * Math.Log10(data);

                Plots[plot].Points.Add(new Point(GetXPlotValue(i, GraphWidth), GetPlotValue(dbValue)));
            }
            // Graph extends outside graph area, to get around the wpf's rendering thick path lines in an overlay box.
            // Only shows half of the width of the plot.
            Plots[plot].Points.Add(new Point(GraphWidth + 3, GraphHeight + 3));
            Plots[plot].Points.Add(new Point(-3, GraphHeight + 3));

        }

        #endregion Methods

        #region Events
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Subscribing to the static timer keeps this instance referenced. OnUnload removes
                // the handler so unloaded graphs are not redrawn or held.
                s_refreshTimer.Tick += OnTimerTick;
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= OnTimerTick;
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("FftOverlayGraph.OnTimerTick");

                // Hidden graphs skip the redraw but stay subscribed.
                if (IsVisible)
                {
                    ShowGraph();
                }
            }
            finally
            {
                // Runs even if ShowGraph throws, so the debug name set above never outlives this
                // tick.
                ThreadManager.ClearDebugName();
            }
        }
        #endregion Events
    }
}
