/*
 * Draws a live spectrum of two meter sources on a log-frequency axis from 20 Hz to 20 kHz, or in
 * difference mode their level ratio in dB. Bound properties feed it: SlotFreqs sets the shared x
 * position of each of the 320 slots and starts a shared 40 ms timer, SourceInfoList picks the left
 * and right sources, and DifferenceMode switches the y range. On each tick of that timer, every
 * loaded and visible instance reads values through AttachAssistant slot by slot, rebuilds its two
 * polylines and moves a peak cursor and a user cursor with dB labels. Clicks or touches on the
 * graph turn the x position back into a frequency and send it to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Effects.Tools;
using PRIRORA.UtilsLib;
using static PRIRORA.NetworkTypes.MeterGraphPrepareEventArgs;
using System.Windows.Threading;
using static MeterSlots.AddinLayout;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for FftGraph.xaml.
    /// </summary>
    public partial class FftGraph : AssignerControlView
    {
        /// <summary>
        /// Meter entry feeding the left (index 0) and right (index 1) plot; it is BlankMeterEntry
        /// when that side has no source, and SourceExists marks which sides are live.
        /// </summary>
        private readonly MeterEntry[] sourceMeters;
        /// <summary>
        /// Static, like the other s_ fields, so every FftGraph shares one frequency axis: this is
        /// the first slot whose x position is at or past the left edge, and it is also the fallback
        /// peak slot.
        /// </summary>
        private static int s_firstVisibleSlot;
        /// <summary>
        /// Inclusive slot range drawn each tick, reaching one slot beyond each visible edge so the
        /// curve runs off the sides instead of stopping short.
        /// </summary>
        private static int s_firstPlotSlot, s_lastPlotSlot;

        /// <summary>
        /// Bottom of the y axis in dB; together with yRange it maps values to pixels in ValueToY,
        /// and only UpdateYRange sets it.
        /// </summary>
        private double yMin;
        private double yRange;
        /// <summary>
        /// SlotFreqs must hold exactly this many entries before the x axis is built.
        /// </summary>
        private const int NumFftVals = 320;
        private const double XAxisMinFreq = 20, XAxisMaxFreq = 20000;
        private const int MaxPlots = 2;
        /// <summary>
        /// One timer serves all instances; each instance adds its handler on load, so a single tick
        /// redraws every loaded graph.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer;
        private readonly int leftIndex;
        private readonly int rightIndex;
        /// <summary>
        /// Normalized x position of each slot: 0 at 20 Hz and 1 at 20 kHz, with values below 0 or
        /// above 1 for slots outside the axis.
        /// </summary>
        private static readonly List<double> s_xVals;

        public static readonly DependencyProperty SlotFreqsProperty = DependencyProperty.Register("SlotFreqs", typeof(List<double>), typeof(FftGraph),
            new PropertyMetadata(null, (o, args) => ((FftGraph)o).UpdateXValues()));

        public static readonly DependencyProperty SourceInfoListProperty = DependencyProperty.Register("SourceInfoList", typeof(List<SourceInfo>), typeof(FftGraph),
            new PropertyMetadata(null, (o, args) => ((FftGraph)o).UpdateSources()));

        public static readonly DependencyProperty SourceExistsProperty = DependencyProperty.Register("SourceExists", typeof(bool[]), typeof(FftGraph),
            new PropertyMetadata(Enumerable.Repeat(false, MaxPlots).ToArray()));
        public static readonly DependencyProperty UserSlotIndexProperty = DependencyProperty.Register("UserSlotIndex", typeof(int), typeof(FftGraph),
            new PropertyMetadata(0));
        /// <summary>
        /// Changing the mode only resets the y range; the next timer tick then calls the matching
        /// draw method.
        /// </summary>
        public static readonly DependencyProperty DifferenceModeProperty = DependencyProperty.Register("DifferenceMode", typeof(bool), typeof(FftGraph),
            new PropertyMetadata(false, (o, args) => ((FftGraph)o).UpdateYRange()));

        private Polyline[] plots;

        static FftGraph()
        {
            // Send priority and a 40 ms interval give about 25 redraws a second; the timer stays
            // off until UpdateXValues receives valid frequencies.
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
            {
                Interval = TimeSpan.FromMilliseconds(40),
                IsEnabled = false
            };
            // Prefilled with zeros so the list already has NumFftVals entries before any
            // frequencies arrive.
            s_xVals = Enumerable.Repeat(0.0,NumFftVals).ToList();
        }

        public FftGraph()
        {
            ViewModelInjected = true;
            this.InitializeComponent();
            // Index 0 is the left plot and index 1 the right; DrawDifference draws the same points
            // into both.
            Plots = new[] { this.leftPlot, this.rightPlot };
            sourceMeters = Enumerable.Repeat(MeterEntry.BlankMeterEntry, MaxPlots).ToArray();
            // DifferenceMode is still false at this point, so the range starts at -60 to 0 dB.
            UpdateYRange();
            (leftIndex, rightIndex) = (0, 1);
        }
        private Polyline[] Plots { get => plots; set => plots = value; }
        private FftAnalyserViewModel FftViewModel => DataContext as FftAnalyserViewModel;

        private double GraphHeight => this.graphGrid.ActualHeight;
        private double GraphWidth => this.graphGrid.ActualWidth;

        public List<double> SlotFreqs
        { get { return (List<double>)GetValue(SlotFreqsProperty); } set { SetValue(SlotFreqsProperty, value); } }

        /// <summary>
        /// Builds the shared x axis from SlotFreqs on a log scale and then enables the timer. It
        /// runs only while the timer is still off, so once the timer is on, later SlotFreqs changes
        /// leave s_xVals as it is unless the timer is disabled again. Example: 20 Hz maps to 0, 20
        /// kHz maps to 1, and about 632 Hz maps to 0.5.
        /// </summary>
        private void UpdateXValues()
        {
            if (s_refreshTimer != null && !s_refreshTimer.IsEnabled)
            {
                if (SlotFreqs != null && SlotFreqs.Count == NumFftVals)
                {
                    var logMin = Math.Log10(XAxisMinFreq);
                    var logMax = Math.Log10(XAxisMaxFreq);
                    s_xVals.Clear();
                    for (var i = 0; i < NumFftVals; i++)
                    {
                        // A zero frequency is given a log of 0, which maps to about -0.43 and
                        // lands left of the axis instead of producing negative infinity.
                        var logFreq = SlotFreqs[i].Equals(0) ? 0 : Math.Log10(SlotFreqs[i]);
                        s_xVals.Add((logFreq - logMin) / (logMax - logMin));
                    }
                    // FindIndex returns -1 when no slot reaches the axis; the first plot slot
                    // still starts at 0 because of Math.Max.
                    s_firstVisibleSlot = s_xVals.FindIndex(x => x >= 0);
                    s_firstPlotSlot = Math.Max(0, s_firstVisibleSlot - 1);
                    var lastVisibleSlot = s_xVals.FindLastIndex(x => x <= 1);
                    s_lastPlotSlot = Math.Min(NumFftVals - 1, lastVisibleSlot + 1);

                    // Enabling the timer starts the redraws and also blocks any later rebuild of
                    // the axis above.
                    s_refreshTimer.IsEnabled = true;
                }
            }
        }

        public List<SourceInfo> SourceInfoList { get => (List<SourceInfo>)GetValue(SourceInfoListProperty); set => SetValue(SourceInfoListProperty, value); }

        /// <summary>
        /// Assigns the left and right plot sources from SourceInfoList by horizontal position, then
        /// publishes which sides exist.
        /// </summary>
        private void UpdateSources()
        {
            var exists = new bool[MaxPlots];
            if (SourceInfoList == null || SourceInfoList.Count == 0)
            {
                (exists[0], exists[1]) = (false, false);
                (sourceMeters[0], sourceMeters[1]) = (MeterEntry.BlankMeterEntry, MeterEntry.BlankMeterEntry);
            }
            else
            {
                if (SourceInfoList.Count == 1)
                {
                    // A single source at XPos 0 or less goes to the left plot; one with XPos
                    // greater than 0 goes to the right plot.
                    if (SourceInfoList[0].XPos <= 0)
                    {
                        exists[0] = true;
                        sourceMeters[0] = SourceInfoList[0].FirstMeter;
                        exists[1] = false;
                        sourceMeters[1] = MeterEntry.BlankMeterEntry;
                    }
                    else
                    {
                        exists[0] = false;
                        sourceMeters[0] = MeterEntry.BlankMeterEntry;
                        exists[1] = true;
                        sourceMeters[1] = SourceInfoList[0].FirstMeter;
                    }
                }
                else
                {
                    SourceInfo leftmost = null, rightmost = null;
                    // Strict comparisons keep the first entry on ties, so leftmost is the first
                    // source with the smallest XPos and rightmost is the first with the largest.
                    foreach (var info in SourceInfoList)
                    {
                        if (leftmost == null || info.XPos < leftmost.XPos) leftmost = info;
                        if (rightmost == null || info.XPos > rightmost.XPos) rightmost = info;
                    }

                    // Both refer to the same object only when every source shares one XPos; the
                    // first two list entries then fill left and right in list order. Example: two
                    // sources both at XPos 0 put entry 0 on the left and entry 1 on the right.
                    if (leftmost == rightmost)
                    {
                        (exists[0], exists[1]) = (true, true);
                        (sourceMeters[0], sourceMeters[1]) = (SourceInfoList[0].FirstMeter, SourceInfoList[1].FirstMeter);
                    }
                    else
                    {
                        if (leftmost != null)
                        {
                            exists[0] = true;
                            sourceMeters[0] = leftmost.FirstMeter;
                        }
                        else
                        {
                            exists[0] = false;
                            sourceMeters[0] = MeterEntry.BlankMeterEntry;
                        }

                        if (rightmost != null)
                        {
                            exists[1] = true;
                            sourceMeters[1] = rightmost.FirstMeter;
                        }
                        else
                        {
                            exists[1] = false;
                            sourceMeters[1] = MeterEntry.BlankMeterEntry;
                        }
                    }
                }
            }
            // A new array is assigned on each call, so the dependency property value changes and
            // bindings are notified even when the flags are unchanged.
            SourceExists = exists;
        }

        public bool[] SourceExists { get => (bool[])GetValue(SourceExistsProperty); set => SetValue(SourceExistsProperty, value); }
        public int UserSlotIndex { get => (int)GetValue(UserSlotIndexProperty); set => SetValue(UserSlotIndexProperty, value); }
        public bool DifferenceMode { get => (bool)GetValue(DifferenceModeProperty); set => SetValue(DifferenceModeProperty, value); }

        /// <summary>
        /// Normal mode shows -60 to 0 dB; difference mode shows -60 to +60 dB, which puts 0 dB at
        /// mid-height, where DrawDifference closes its fill.
        /// </summary>
        private void UpdateYRange()
        {
            if (DifferenceMode)
            {
                (yMin, yRange) = (-60, 120);
            }
            else
            {
                (yMin, yRange) = (-60, 60);
            }
        }
        /// <summary>
        /// Subscriptions follow load and unload, so only loaded instances redraw on the shared
        /// timer.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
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

        private void OnGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetUserFreqFromPoint(e.GetPosition(this.graphGrid));
        }

        private void OnGraphTouchDown(object sender, TouchEventArgs e)
        {
            SetUserFreqFromPoint(e.GetTouchPoint(this.graphGrid).Position);
        }

        /// <summary>
        /// Inverts the log x mapping to get a frequency and asks the view model to set it on the
        /// server. Example: x at half the width gives 10^(log10 20 + 3 × 0.5) ≈ 632 Hz, x = 0 gives
        /// 20 Hz, and the full width gives 20 kHz.
        /// </summary>
        private void SetUserFreqFromPoint(Point point)
        {
            if (FftViewModel != null)
            {
                FftViewModel.UserFreq.RequestSetInServer(Math.Pow(10, Math.Log10(XAxisMinFreq) + Math.Log10(XAxisMaxFreq / XAxisMinFreq) * point.X / this.GraphWidth));
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // CloseConfig runs before drawing and DisableNode runs in finally, so the second call
            // happens even when drawing throws or the graph is hidden.
            try
            {
                ControlProviderPaneSite.CloseConfig("FftGraph.OnTimerTick");
                // Hidden graphs skip drawing but keep their subscription.
                if (IsVisible)
                {
                    if (DifferenceMode)
                    {
                        DrawDifference();
                    }
                    else
                    {
                        DrawSpectrum();
                    }
                }
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        /// <summary>
        /// Returns an empty string when the view model or its labels are missing, or when the index
        /// falls outside the label list.
        /// </summary>
        private string GetSlotLabel(int slotIndex) => FftViewModel != null && FftViewModel.SlotFreqLabels != null && slotIndex >= 0 && slotIndex < FftViewModel.SlotFreqLabels.Count ?
                FftViewModel.SlotFreqLabels[slotIndex] : string.Empty;

        private double SlotToX(int slotIndex) => s_xVals[slotIndex] * this.GraphWidth;
        /// <summary>
        /// Example in normal mode (yMin -60, yRange 60): 0 dB maps to the top, -30 dB to half the
        /// height and -60 dB to the bottom; values outside the range land off the graph.
        /// </summary>
        private double ValueToY(double value) => (1 - (value - yMin) / yRange) * this.GraphHeight;

        /// <summary>
        /// Rebuilds each existing plot from its meter values in dB and tracks the highest value
        /// across both plots as the peak. It also records each plot's value at UserSlotIndex, then
        /// moves the peak and user cursors.
        /// </summary>
        private void DrawSpectrum()
        {
            var maxSlotIndex = s_firstVisibleSlot;
            var userMaxVal = Double.NegativeInfinity;
            var maxVals = Enumerable.Repeat(double.NegativeInfinity, MaxPlots).ToArray();

            for (var ix = 0; ix < MaxPlots; ix++)
            {
                Plots[ix].Points.Clear();
                if (SourceExists[ix])
                {
                    for (var slotIndex = s_firstPlotSlot; slotIndex <= s_lastPlotSlot; slotIndex++)
                    {
                        // Consecutive slots are read at MeterNum plus the slot index, and each
                        // reading becomes 20·log10 of the value, so 0.1 gives -20 dB and 0 gives
                        // negative infinity.
                        var val = XAxisMinFreq * Math.Log10(AttachAssistant(sourceMeters[ix].MeterNum + (uint)slotIndex, sourceMeters[ix].MeterType));
                        if (val > userMaxVal)
                        {
                            userMaxVal = val;
                            maxSlotIndex = slotIndex;
                        }

                        // Only the user slot's value is kept per plot; maxVals stays at negative
                        // infinity when that slot is outside the drawn range or the plot has no
                        // source.
                        if (slotIndex == UserSlotIndex && val > maxVals[ix]) maxVals[ix] = val;
                        Plots[ix].Points.Add(new Point(SlotToX(slotIndex), ValueToY(val)));
                    }

                    // Two corner points, 3 units outside the bottom edges, close the outline under
                    // the curve.
                    Plots[ix].Points.Add(new Point(this.GraphWidth + 3, this.GraphHeight + 3));
                    Plots[ix].Points.Add(new Point(-3, this.GraphHeight + 3));
                }
            }

            // With no source at all, the peak stays at s_firstVisibleSlot and its label shows
            // -∞dB.
            PositionCursor(peakVerticalLine, peakLevelLine, SlotToX(maxSlotIndex), ValueToY(userMaxVal), peakLabel, GetSlotLabel(maxSlotIndex), userMaxVal);

            // The label lists the left value and then the right value, each only for a side that
            // exists.
            PositionCursor(userVerticalLine, userLeftLevelLine, SlotToX(UserSlotIndex), ValueToY(maxVals[0]), userLabel,
                GetSlotLabel(UserSlotIndex), SourceExists[0] ? maxVals[0] : (double?)null, SourceExists[1] ? maxVals[1] : (double?)null);
            // The same vertical line is placed again, this time setting the right plot's level
            // line and no label.
            PositionCursor(userVerticalLine, userRightLevelLine, SlotToX(UserSlotIndex), ValueToY(maxVals[1]));
        }

        /// <summary>
        /// Shows the right source relative to the left in dB for each slot, drawn only when both
        /// sides exist; the peak is the slot with the largest magnitude, and it keeps its sign.
        /// </summary>
        private void DrawDifference()
        {
            var maxSlotIndex = s_firstVisibleSlot;
            var userMaxVal = 0.0;
            var maxVals = Enumerable.Repeat(0.0, 2).ToArray();

            foreach (var plot in Plots)
            {
                plot.Points.Clear();
            }

            if (SourceExists[leftIndex] && SourceExists[rightIndex])
            {
                for (var slotIndex = s_firstPlotSlot; slotIndex <= s_lastPlotSlot; slotIndex++)
                {
                    var val0 = AttachAssistant(sourceMeters[leftIndex].MeterNum + (uint)slotIndex, sourceMeters[leftIndex].MeterType);
                    var val1 = AttachAssistant(sourceMeters[rightIndex].MeterNum + (uint)slotIndex, sourceMeters[rightIndex].MeterType);

                    // Zero readings avoid log10(0): both zero gives 0, a zero left reading alone
                    // gives +∞, and a zero right reading alone gives -∞. Example: left 0.1 and
                    // right 0.2 give 20 × (log10 0.2 − log10 0.1) ≈ +6.0 dB.
                    var val = val0.Equals(0) ? (val1.Equals(0) ? 0 : double.PositiveInfinity) : (val1.Equals(0) ? double.NegativeInfinity :
                        XAxisMinFreq * (Math.Log10(val1) - Math.Log10(val0)));
                    if (Math.Abs(val) > Math.Abs(userMaxVal))
                    {
                        userMaxVal = val;
                        maxSlotIndex = slotIndex;
                    }

                    if (slotIndex == UserSlotIndex && Math.Abs(val) > Math.Abs(maxVals[leftIndex])) maxVals[leftIndex] = val;
                    // Both polylines receive the same point.
                    var pt = new Point(SlotToX(slotIndex), ValueToY(val));
                    Plots[0].Points.Add(pt);
                    Plots[1].Points.Add(pt);
                }

                // Only plot 0 is closed along the 0 dB line at mid-height, so it encloses the area
                // between the curve and 0 dB while plot 1 stays an open line.
                Plots[0].Points.Add(new Point(this.GraphWidth + 3, 0.5 * this.GraphHeight));
                Plots[0].Points.Add(new Point(-3, 0.5 * this.GraphHeight));
            }

            PositionCursor(peakVerticalLine, peakLevelLine, SlotToX(maxSlotIndex), ValueToY(userMaxVal), peakLabel, GetSlotLabel(maxSlotIndex), userMaxVal);

            // Only the left level line moves here; userRightLevelLine keeps its last position.
            PositionCursor(userVerticalLine, userLeftLevelLine, SlotToX(UserSlotIndex), ValueToY(maxVals[leftIndex]), userLabel,
                GetSlotLabel(UserSlotIndex), maxVals[leftIndex]);
        }

        /// <summary>
        /// Places a crosshair, a full-height vertical line at x and a full-width horizontal line at
        /// y, and optionally fills in and moves a label.
        /// </summary>
        private void PositionCursor(Line verticalLine, Line horizontalLine, double x, double y, TextBlock label = null, string labelText = "", double? firstValue = null, double? secondValue = null)
        {
            // Coordinates are floored and offset by 0.5, then passed to LoadMenuItem with the
            // bounds 0.5 and the graph size minus 0.5.
            x = DockingPaneConverterPaneSite.LoadMenuItem(Math.Floor(x) + 0.5, 0.5, GraphWidth - 0.5);
            y = DockingPaneConverterPaneSite.LoadMenuItem(Math.Floor(y) + 0.5, 0.5, GraphHeight - 0.5);

            verticalLine.X1 = x;
            verticalLine.X2 = x;
            verticalLine.Y1 = 0;
            verticalLine.Y2 = this.GraphHeight;

            horizontalLine.X1 = 0;
            horizontalLine.X2 = this.GraphWidth;
            horizontalLine.Y1 = y;
            horizontalLine.Y2 = y;

            if (label != null)
            {
                label.Text = labelText;
                // Each value goes on its own line with one decimal and a dB suffix, and infinities
                // appear as ∞ signs; for example, -12.34 becomes -12.3dB.
                if (firstValue.HasValue)
                    label.Text += Environment.NewLine + (double.IsNegativeInfinity(firstValue.Value) ? "-∞" :
                        double.IsPositiveInfinity(firstValue.Value) ? "∞" : firstValue.Value.ToString("F1")) + "dB";
                if (secondValue.HasValue)
                    label.Text += Environment.NewLine + (double.IsNegativeInfinity(secondValue.Value) ? "-∞" :
                        double.IsPositiveInfinity(secondValue.Value) ? "∞" : secondValue.Value.ToString("F1")) + "dB";

                // Uses the label's ActualWidth and ActualHeight from the last layout pass, not
                // sizes measured from the text just set.
                var roomAbove = y > label.ActualHeight + 8;
                var roomRight = x < (GraphWidth - label.ActualWidth - 8);
                // The label sits 4 units right of the vertical line if it fits, otherwise to its
                // left; it sits at the top if there is room above the level line, otherwise just
                // below that line.
                label.Margin = new Thickness(roomRight ? x + 4 : x - label.ActualWidth - 4,
                    roomAbove ? 4 : y + 4, 0, 0);
            }
        }
    }
}
