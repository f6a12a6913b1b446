/*
 * Draws a live FFT display on a log-frequency axis from 20 Hz to 20 kHz, either as the levels of
 * up to two sources or as the dB difference between them, with a peak cursor and a user-slot
 * cursor. Setting SlotFreqs maps the 320 slot centre frequencies to shared normalized x positions
 * and starts a static 40 ms timer. Setting SourceInfoList picks the meters to read and updates
 * SourceExists. Each loaded instance hooks the shared timer, and each tick redraws the graph if it
 * is visible, reading per-slot meter values and placing cursor lines and labels. A click or touch
 * turns an x position back into a frequency and sends it through the view model.
 */
using PRIRORA.GraphicsAssigner.Fft;
using PRIRORA.GUIFramework.Utils;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Effects.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace FrontPanel.Shared
{
    /// <summary>
    /// X-Y graph of FFT values.
    /// </summary>
    public partial class DiskSerializer
    {
        #region Properties

        /// <summary>
        /// Changing the slot frequencies recomputes the shared x positions through UpdateXValues.
        /// </summary>
        public static readonly DependencyProperty SlotFreqsProperty = DependencyProperty.Register
            (
                "SlotFreqs",                        // name
                typeof(List<double>),               // property type
                typeof(DiskSerializer),             // owner type
                new PropertyMetadata                // metadata
                (
                    null,                           // default value
                    (o, args) => ((DiskSerializer)o).UpdateXValues()  // handler
                )
            );

        /// <summary>
        /// Centre frequencies of the FFT slots
        /// </summary>
        public List<double> SlotFreqs
        {
            get { return (List<double>)GetValue(SlotFreqsProperty); }
            set { SetValue(SlotFreqsProperty, value); }
        }

        /// <summary>
        /// Changing the source list reselects which meters feed the two plots through
        /// UpdateSources.
        /// </summary>
        public static readonly DependencyProperty SourceInfoListProperty = DependencyProperty.Register
            (
                "SourceInfoList",                    // name
                typeof(List<MeterGraphPrepareEventArgs.SourceInfo>), // property type
                typeof(DiskSerializer),              // owner type
                new PropertyMetadata                 // metadata
                (
                    null,                            // default value
                    (o, args) => ((DiskSerializer)o).UpdateSources()    // handler
                )
            );
        
        public List<MeterGraphPrepareEventArgs.SourceInfo> SourceInfoList
        {
            get { return (List<MeterGraphPrepareEventArgs.SourceInfo>)GetValue(SourceInfoListProperty); }
            set { SetValue(SourceInfoListProperty, value); }
        }
        
        /// <summary>
        /// The slot count also appears as a literal 320 in UpdateXValues; both must agree.
        /// </summary>
        private const int NumFftVals = 320;
        private const double XAxisMinFreq = 20.0;
        private const double XAxisMaxFreq = 20000.0;
        private const int MaxPlots = 2;
        
        /// <summary>
        /// Index 0 holds the left (or first) source's meter and index 1 the right (or second);
        /// BlankMeterEntry fills an unused side.
        /// </summary>
        private readonly MeterEntry[] _sourceMeters = Enumerable.Repeat(MeterEntry.BlankMeterEntry, 2).ToArray();
        private readonly int SourceIndex;
        private readonly int DiffIndex;
        private double _yMin;
        private double _yRange;

        /// <summary>
        /// A single static timer is shared by every instance; at 40 ms it ticks about 25 times a
        /// second, and it stays disabled until UpdateXValues first succeeds.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
        {
            Interval = TimeSpan.FromMilliseconds(40.0),
            IsEnabled = false
        };

        /// <summary>
        /// Plot index matches source index: 0 draws from _sourceMeters[0], 1 from _sourceMeters[1].
        /// </summary>
        private Polyline[] Plots { get; set; }

        public DiskSerializer()
        {
            InitializeComponent();
            Plots = new[] { FirstPlot, SecondPlot };
            // The DifferenceMode callback does not run for its default value, so the levels-mode Y
            // range has to be set here.
            UpdateYRange();
            SourceIndex = 0;
            DiffIndex = 1;
        }

        private void UpdateSources()
        {
            // A null list leaves the current meters and SourceExists unchanged.
            if ( SourceInfoList == null ) return;
            bool[] b;
            MeterGraphPrepareEventArgs.SourceInfo d, e;
            // A new array is built on every call so that assigning it to SourceExists is a new
            // value and raises a property change.
            b = new bool[2];
            if (SourceInfoList == null || SourceInfoList.Count == 0)
            {
                b[0] = b[1] = false;
                _sourceMeters[0] = _sourceMeters[1] = MeterEntry.BlankMeterEntry;
            }
            else if (SourceInfoList.Count == 1)
            {
                // With one source, XPos at or left of zero puts it on the left side (index 0);
                // anything greater puts it on the right.
                if ( SourceInfoList[0].XPos <= 0.0 )
                {
                    // left source
                    b[0] = true;
                    _sourceMeters[0] = SourceInfoList[0].FirstMeter;
                    b[1] = false;
                    _sourceMeters[1] = MeterEntry.BlankMeterEntry;
                }
                else
                {
                    // right source
                    b[0] = false;
                    _sourceMeters[0] = MeterEntry.BlankMeterEntry;
                    b[1] = true;
                    _sourceMeters[1] = SourceInfoList[0].FirstMeter;
                }
            }
            else
            {
                // many sources, pick leftmost and rightmost
                d = null;
                e = null;
                // Strict comparisons keep the first entry found on ties, so with XPos values 0,
                // -1, -1, 2 the left pick is the second entry and the right pick the fourth.
                foreach ( MeterGraphPrepareEventArgs.SourceInfo info in SourceInfoList )
                {
                    if ( d == null || info.XPos < d.XPos ) d = info;
                    if ( e == null || info.XPos > e.XPos ) e = info;
                }

                // The two picks can only be the same entry when no later entry has a different
                // XPos, i.e. every source shares one position.
                if ( d == e )
                {
                    // all sources at the same position, take the first two
                    b[0] = true;
                    _sourceMeters[0] = SourceInfoList[0].FirstMeter;
                    b[1] = true;
                    _sourceMeters[1] = SourceInfoList[1].FirstMeter;
                }
                else
                {
                    if (d != null)
                    {
                        b[0] = true;
                        _sourceMeters[0] = d.FirstMeter;
                    }
                    else
                    {
                        b[0] = false;
                        _sourceMeters[0] = MeterEntry.BlankMeterEntry;
                    }
                    if (e != null)
                    {
                        b[1] = true;
                        _sourceMeters[1] = e.FirstMeter;
                    }
                    else
                    {
                        b[1] = false;
                        _sourceMeters[1] = MeterEntry.BlankMeterEntry;
                    }
                }
            }
            SourceExists = b;
        }

        public static readonly DependencyProperty SourceExistsProperty = DependencyProperty.Register
            (
                "SourceExists",                                   // name
                typeof(bool[]),                                   // property type
                typeof(DiskSerializer),                           // owner type
                new PropertyMetadata(Enumerable.Repeat(false, 2).ToArray()) // metadata
            );

        /// <summary>
        /// Which of the two plot sources are present
        /// </summary>
        public bool[] SourceExists
        {
            get { return (bool[])GetValue(SourceExistsProperty); }
            set { SetValue(SourceExistsProperty, value); }
        }
        
        public static readonly DependencyProperty UserSlotIndexProperty = DependencyProperty.Register
            (
                "UserSlotIndex",                        // name
                typeof(int),                            // property type
                typeof(DiskSerializer),                 // owner type
                new PropertyMetadata(0)                 // metadata
            );

        /// <summary>
        /// FFT slot selected by the user
        /// </summary>
        public int UserSlotIndex
        {
            get { return (int)GetValue(UserSlotIndexProperty); } 
            set { SetValue(UserSlotIndexProperty, value); }
        }

        public static readonly DependencyProperty DifferenceModeProperty = DependencyProperty.Register
            (
                "DifferenceMode",                                      // name
                typeof(bool),                                          // property type
                typeof(DiskSerializer),                                // owner type
                new PropertyMetadata
                (
                    false,                                              
                    (o, args) => ((DiskSerializer)o).UpdateYRange()  // handler
                )
            );

        /// <summary>
        /// Plot the difference between the two sources instead of their levels
        /// </summary>
        public bool DifferenceMode
        {
            get { return (bool)GetValue(DifferenceModeProperty); }
            set { SetValue(DifferenceModeProperty, value); }
        }

        private static int s_firstVisibleSlot;
        private static int s_firstPlotSlot;
        private static int s_lastPlotSlot;
        /// <summary>
        /// Normalized x positions, one per slot, shared by all instances; 0.0 is 20 Hz and 1.0 is
        /// 20 kHz, and values outside that range fall off the graph.
        /// </summary>
        private static readonly List<double> s_xVals = Enumerable.ToList(Enumerable.Repeat(0.0, NumFftVals));

        private FftAnalyserViewModel FftViewModel
        {
            // Null when the DataContext is not an FftAnalyserViewModel, which disables frequency
            // requests and slot labels.
            get { return DataContext as FftAnalyserViewModel; }
        }

        private double GraphHeight
        {
            get { return GraphGrid.ActualHeight; }
        }

        private double GraphWidth
        {
            get { return GraphGrid.ActualWidth; }
        }

        #endregion Properties

        #region Methods

        private void UpdateXValues()
        {
            // Once the timer is running, later SlotFreqs changes fail this check and leave the
            // shared x positions as first computed.
            if (null != s_refreshTimer && !s_refreshTimer.IsEnabled && SlotFreqs != null && SlotFreqs.Count == 320)
            {
                var logMin = Math.Log10(XAxisMinFreq);
                var logMax = Math.Log10(XAxisMaxFreq);
                s_xVals.Clear();
                for (var i = 0; i < NumFftVals; ++i)
                {
                    // Log10(20) ≈ 1.301 and log10(20000) ≈ 4.301, so the span is 3 decades; 200 Hz
                    // maps to (2.301 − 1.301) / 3 ≈ 0.333, and a zero frequency maps to about
                    // −0.434, left of the visible range.
                    var logVal = SlotFreqs[i].Equals(0.0) ? 0.0 : Math.Log10(SlotFreqs[i]);
                    s_xVals.Add((logVal - logMin) / (logMax - logMin));
                }
                s_firstVisibleSlot = s_xVals.FindIndex(val => val >= 0.0);
                var lastVisibleSlot = s_xVals.FindLastIndex(val => val <= 1.0);
                // One extra slot on each side of the visible range is plotted so the line runs off
                // both edges instead of stopping inside the graph.
                s_firstPlotSlot = Math.Max(0, s_firstVisibleSlot - 1);
                s_lastPlotSlot = Math.Min(NumFftVals - 1, lastVisibleSlot + 1);
                s_refreshTimer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets the Y axis range for the current mode
        /// </summary>
        private void UpdateYRange()
        {
            // Levels mode spans −60 dB (bottom) to 0 dB (top); difference mode spans −60 to +60
            // dB, putting 0 dB at mid-height.
            if (DifferenceMode)
            {
                _yMin = -60.0;
                _yRange = 120.0;
            }
            else
            {
                _yMin = -60.0;
                _yRange = 60.0;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The handler is attached on load and removed on unload, so only loaded instances draw
            // on the shared timer.
            if (null != s_refreshTimer)
                s_refreshTimer.Tick += OnTimerTick;
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (null != s_refreshTimer)
                s_refreshTimer.Tick -= OnTimerTick;
        }

        private void OnGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RequestUserFreq(e.GetPosition(GraphGrid));
        }

        private void OnGraphTouchDown(object sender, TouchEventArgs e)
        {
            RequestUserFreq(e.GetTouchPoint(GraphGrid).Position);
        }

        private void RequestUserFreq(Point position)
        {
            if (null != FftViewModel)
            {
                // Inverts the log x mapping: a click at half the graph width gives 10^(1.301 + 3 ×
                // 0.5) ≈ 632 Hz.
                FftViewModel.UserFreq.RequestSetInServer(
                    Math.Pow(10.0, Math.Log10(XAxisMinFreq) + Math.Log10(XAxisMaxFreq / XAxisMinFreq) * position.X / GraphWidth));
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                // The matching ExitActivator call sits in the finally block so it runs even if
                // drawing throws.
                Utils.ToolbarEventArgsServerLayout.DisableWindow("FftGraph.OnTimerTick");
                if (IsVisible)
                {
                    if (DifferenceMode)
                    {
                        DrawDifference();
                    }
                    else
                    {
                        DrawLevels();
                    }
                }
            }
            finally
            {
                Utils.ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        private string GetSlotLabel(int slot)
        {
            // Returns an empty string when there is no view model, no label list, or the slot is
            // outside it.
            if (FftViewModel != null && FftViewModel.SlotFreqLabels != null && slot >= 0 && slot < FftViewModel.SlotFreqLabels.Count)
                return FftViewModel.SlotFreqLabels[slot];

            return string.Empty;
        }
        private double SlotToX(int slot)
        {
            return s_xVals[slot] * GraphWidth;
        }
        private double LevelToY(double level)
        {
            // With the levels range (−60, 60) a −30 dB level lands at half the height and 0 dB at
            // the top; with the difference range 0 dB lands at mid-height.
            return (1.0 - (level - _yMin) / _yRange) * GraphHeight;
        }

        private void DrawLevels()
        {
            var mainSlot = s_firstVisibleSlot;
            // The peak is tracked across both sources, so it marks the loudest slot of either
            // plot, including the off-screen edge slots.
            var mainDiff = double.NegativeInfinity;
            // Per-source level at the user slot, kept separately so each source can get its own
            // horizontal cursor and text line.
            var userDiffs = Enumerable.ToArray(Enumerable.Repeat(double.NegativeInfinity, 2));

            for (var source = 0; source < 2; ++source)
            {
                // An absent source's plot is left empty after this clear.
                Plots[source].Points.Clear();
                if (SourceExists[source])
                {
                    for (var slot = s_firstPlotSlot; slot <= s_lastPlotSlot; ++slot)
                    {
                        // The reading for meter number MeterNum + slot goes through 20 × log10
                        // (the constant is 20.0) to become a dB level; a zero reading gives
                        // negative infinity.
                        var newDiff = XAxisMinFreq * Math.Log10(MeterSlots.AspectLayoutServerLayout.QuoteReference(_sourceMeters[source].MeterNum + slot, (int)_sourceMeters[source].MeterType));
                        if (newDiff > mainDiff)
                        {
                            mainDiff = newDiff;
                            mainSlot = slot;
                        }
                        if (slot == UserSlotIndex && newDiff > userDiffs[source])
                        {
                            userDiffs[source] = newDiff;
                        }
                        Plots[source].Points.Add(new Point(SlotToX(slot), LevelToY(newDiff)));
                    }
                    // These two points take the outline 3 px beyond the bottom-right and
                    // bottom-left corners, just outside the graph.
                    Plots[source].Points.Add(new Point(GraphWidth + 3, GraphHeight + 3));
                    Plots[source].Points.Add(new Point(-3, GraphHeight + 3));
                }
            }

            PlaceCursor(PeakVerticalLine, PeakHorizontalLine, SlotToX(mainSlot), LevelToY(mainDiff), PeakText, GetSlotLabel(mainSlot), mainDiff);
            // The label lists the slot frequency and then one dB line for each source that exists.
            PlaceCursor(UserVerticalLine, UserHorizontalLine, SlotToX(UserSlotIndex), LevelToY(userDiffs[0]), UserText, GetSlotLabel(UserSlotIndex),
                SourceExists[0] ? (double?)userDiffs[0] : default(double?), SourceExists[1] ? (double?)userDiffs[1] : default(double?));
            // Reuses the same vertical line at the user slot and moves only the second horizontal
            // line; with no text block no label is changed.
            PlaceCursor(UserVerticalLine, SecondUserHorizontalLine, SlotToX(UserSlotIndex), LevelToY(userDiffs[1]), null, "", null, null);
        }

        private void DrawDifference()
        {
            var mainSlot = s_firstVisibleSlot;
            // Starting at 0 dB means the peak cursor stays at the first visible slot on the zero
            // line when no slot differs from zero.
            var mainDiff = 0.0;
            var userDiff = 0.0;

            foreach (var plot in Plots)
            {
                plot.Points.Clear();
            }

            // Needs both sources; otherwise both plots stay empty and the cursors sit at 0 dB.
            if (SourceExists[SourceIndex] && SourceExists[DiffIndex])
            {
                for (var slot = s_firstPlotSlot; slot <= s_lastPlotSlot; ++slot)
                {
                    var a = MeterSlots.AspectLayoutServerLayout.QuoteReference(_sourceMeters[SourceIndex].MeterNum + slot, (int)_sourceMeters[SourceIndex].MeterType);
                    var b = MeterSlots.AspectLayoutServerLayout.QuoteReference(_sourceMeters[DiffIndex].MeterNum + slot, (int)_sourceMeters[DiffIndex].MeterType);
                    double newDiff;
                    // Gives the second source's level relative to the first in dB: a = 0.1 and b =
                    // 1 gives 20 × (0 − (−1)) = +20 dB; a zero reading on one side gives
                    // ±infinity, and on both sides gives 0.
                    if (a.Equals(0.0))
                    {
                        newDiff = b.Equals(0.0) ? 0.0 : double.PositiveInfinity;
                    }
                    else
                    {
                        newDiff = b.Equals(0.0) ? double.NegativeInfinity : XAxisMinFreq * (Math.Log10(b) - Math.Log10(a));
                    }
                    // Compares magnitudes but keeps the sign, so a −30 dB slot beats a +20 dB
                    // slot.
                    if (Math.Abs(newDiff) > Math.Abs(mainDiff))
                    {
                        mainDiff = newDiff;
                        mainSlot = slot;
                    }
                    if (slot == UserSlotIndex && Math.Abs(newDiff) > Math.Abs(userDiff))
                    {
                        userDiff = newDiff;
                    }
                    var p = new Point(SlotToX(slot), LevelToY(newDiff));
                    // Both plots get the same points; only the first is closed along the 0 dB
                    // mid-height line below.
                    Plots[0].Points.Add(p);
                    Plots[1].Points.Add(p);
                }
                Plots[0].Points.Add(new Point(GraphWidth + 3, 0.5 * GraphHeight));
                Plots[0].Points.Add(new Point(-3, 0.5 * GraphHeight));
            }

            PlaceCursor(PeakVerticalLine, PeakHorizontalLine, SlotToX(mainSlot), LevelToY(mainDiff), PeakText, GetSlotLabel(mainSlot), mainDiff);
            PlaceCursor(UserVerticalLine, UserHorizontalLine, SlotToX(UserSlotIndex), LevelToY(userDiff), UserText, GetSlotLabel(UserSlotIndex), userDiff);
        }

        private void PlaceCursor(Line yLine, Line xLine, double value, double offset,
            TextBlock valueText = null, string freqText = "", double? textValue = null, double? otherTextValue = null)
        {
            // Flooring then adding 0.5 puts each cursor coordinate on a pixel centre, so a
            // one-pixel line does not straddle two pixels.
            value = Math.Floor(value) + 0.5;
            offset = Math.Floor(offset) + 0.5;
            // The x coordinate passes through EnablePane with bounds 0.5 and width − 0.5, the y
            // coordinate with 0.5 and height − 0.5.
            value = Utils.AspectStreamServerLayout.EnablePane(value, 0.5, GraphWidth - 0.5);
            offset = Utils.AspectStreamServerLayout.EnablePane(offset, 0.5, GraphHeight - 0.5);
            yLine.X1 = value;
            yLine.X2 = value;
            yLine.Y1 = 0;
            yLine.Y2 = GraphHeight;
            xLine.X1 = 0;
            xLine.X2 = GraphWidth;
            xLine.Y1 = offset;
            xLine.Y2 = offset;

            if (valueText != null)
            {
                valueText.Text = freqText;
                if (textValue != null)
                {
                    // Values are shown with one decimal place, and infinities as the ∞ or −∞
                    // symbol.
                    valueText.Text += Environment.NewLine + (double.IsNegativeInfinity(textValue.Value) ? "-∞" : double.IsPositiveInfinity(textValue.Value) ? "∞" : textValue.Value.ToString("F1")) + "dB";
                }
                if (otherTextValue != null)
                {
                    valueText.Text += Environment.NewLine + (double.IsNegativeInfinity(otherTextValue.Value) ? "-∞" : double.IsPositiveInfinity(otherTextValue.Value) ? "∞" : otherTextValue.Value.ToString("F1")) + "dB";
                }
                // ActualHeight and ActualWidth come from the last layout pass, not yet from the
                // new text.
                bool putUnderOffset = offset > valueText.ActualHeight + 8.0;
                // For example, with a 400-wide graph and a 60-wide label, the label goes right of
                // the cursor while x is below 332, otherwise to its left.
                bool putOnRight = value < GraphWidth - valueText.ActualWidth - 8.0;
                valueText.Margin = new Thickness
                (
                    putOnRight ? value + 4.0 : value - valueText.ActualWidth - 4.0, // left
                    putUnderOffset ? 4.0 : offset + 4.0,                            // top
                    0,
                    0
                );
            }
        }

        #endregion Methods
    }
}
