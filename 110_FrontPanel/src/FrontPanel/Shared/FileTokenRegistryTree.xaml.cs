/*
 * Draws two spectrum curves, or the dB difference between them, on a log-scaled frequency axis
 * from 20 to 20000, and moves a peak cursor and a user-slot cursor with text labels. The frequency
 * of each slot arrives through SlotFreqs and is turned once into shared normalized x positions;
 * the sources arrive through SourceInfoList and are sorted into a left/reference entry and a
 * right/compare entry. A static 40 ms DispatcherTimer drives the redraws. It starts only after the
 * x positions exist, and each loaded instance hooks its tick. Clicking or touching the graph sends
 * the frequency under the pointer to the view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using PRIRORA.ViewModel.Effects.Tools;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.MeterSlotsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for FileTokenRegistryTree.xaml
    /// </summary>
    public partial class FileTokenRegistryTree : UserControl
    {
        /// <summary>
        /// SlotFreqs must hold exactly this many entries before x positions are computed, and the
        /// shared s_xVals list is sized to match, so slot indexes run 0 to 319.
        /// </summary>
        private const int NumFftVals = 320;

        /// <summary>
        /// Ends of the logarithmic x axis: UpdateXValues maps the lower bound to x 0 and the upper
        /// bound to x 1, and SetUserFrequency maps pixels back between the same bounds.
        /// </summary>
        private const double XAxisMinFreq = 20;
        private const double XAxisMaxFreq = 20000;
        private const int MaxPlots = 2;

        private Polyline[] m_plots;

        Polyline[] Plots
        {
            get { return m_plots; }
            set { m_plots = value; }
        }
        
        /// <summary>
        /// Static, so every instance of the control shares the slot range and x positions that
        /// UpdateXValues computed first.
        /// </summary>
        private static int s_firstVisibleSlot;
        private static int s_firstPlotSlot;
        private static int s_lastPlotSlot;
        /// <summary>
        /// Normalized x of each slot, 0 at the lower axis bound and 1 at the upper one; values
        /// outside 0..1 lie off the graph.
        /// </summary>
        private static readonly List<double> s_xVals;

        /// <summary>
        /// Index 0 holds the left or reference meter and index 1 the right or compare meter, in
        /// step with SourceExists.
        /// </summary>
        private readonly MeterEntry[] m_meterList;
	    private readonly int m_referenceIndex = 0;
	    private readonly int m_compareIndex = 1;
        private double m_graphMinValue = -60;
        private double m_graphHeightRange;

        private FftAnalyserViewModel FftViewModel
        {
            get { return DataContext as FftAnalyserViewModel; }
        }

        private double GraphHeight
        {
            get { return xaml_grid_graph.ActualHeight; }
        }

        private double GraphWidth
        {
            get { return xaml_grid_graph.ActualWidth; }
        }

        #region Dependency properties

        /// <summary>
        /// Setting SlotFreqs calls UpdateXValues, which only acts while the shared timer is still
        /// off.
        /// </summary>
        public static readonly DependencyProperty SlotFreqsProperty = DependencyProperty.Register(
            "SlotFreqs", typeof(List<double>), typeof(FileTokenRegistryTree), new PropertyMetadata(null, (o, args) => ((FileTokenRegistryTree)o).UpdateXValues()));

        private static readonly DispatcherTimer s_refreshTimer;

        static FileTokenRegistryTree()
        {
            // Send priority and a 40 ms interval give about 25 redraws a second; the timer stays
            // off until UpdateXValues has filled s_xVals, so no tick reads unset positions.
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send) {Interval = TimeSpan.FromMilliseconds(40), IsEnabled = false};
            s_xVals = Enumerable.Repeat(0.0, NumFftVals).ToList();
        }

        /// <summary>
        /// Runs once in practice: it needs a full 320-entry frequency list, and it turns the timer
        /// on at the end, after which later calls do nothing.
        /// </summary>
        private void UpdateXValues()
        {
            if (s_refreshTimer != null && !s_refreshTimer.IsEnabled && SlotFreqs != null && SlotFreqs.Count == NumFftVals)
            {
                var logMin = Math.Log10(XAxisMinFreq);
                var logMax = Math.Log10(XAxisMaxFreq);
                s_xVals.Clear();
                for (var i = 0; i < NumFftVals; i++)
                {
                    // A frequency of 0 gets log value 0, which maps to about -0.43, left of the
                    // visible range.
                    var logLocal = SlotFreqs[i].Equals(0) ? 0 : Math.Log10(SlotFreqs[i]);
                    // Worked numbers: log10(20)=1.301 and log10(20000)=4.301, so 200 maps to
                    // (2.301-1.301)/3 = 0.333 and 632.5 maps to 0.5.
                    s_xVals.Add((logLocal - logMin) / (logMax - logMin));
                }

                // FindIndex gives -1 when no slot is visible; the Math.Max below keeps the plot
                // range from going negative.
                s_firstVisibleSlot = s_xVals.FindIndex(xVal => xVal >= 0);
                var lastVisibleSlot = s_xVals.FindLastIndex(xVal => xVal <= 1);
                // One extra slot on each side lets the curve run off the edges of the graph
                // instead of stopping inside it.
                s_firstPlotSlot = Math.Max(0, s_firstVisibleSlot - 1);
                s_lastPlotSlot = Math.Min(319, lastVisibleSlot + 1);
                s_refreshTimer.IsEnabled = true;
            }
        }

        public static readonly DependencyProperty SourceInfoListProperty = DependencyProperty.Register(
            "SourceInfoList", typeof(List<MeterGraphPrepareEventArgs.SourceInfo>), typeof(FileTokenRegistryTree), new PropertyMetadata(null, (o, args) => ((FileTokenRegistryTree)o).UpdateSources()));

        private void UpdateSources()
        {
            // With no list, both meters are blanked and neither curve is drawn.
            if (SourceInfoList == null)
            {
                m_meterList[0] = m_meterList[1] = MeterEntry.BlankMeterEntry;
                SourceExists = new[] { false, false };
                return;
            }

            bool[] sourceExists;
            var preVal = new[] { false, false };
            sourceExists = preVal;

            if (SourceInfoList == null || SourceInfoList.Count == 0)
            {
                sourceExists[0] = sourceExists[1] = false;
                m_meterList[0] = m_meterList[1] = MeterEntry.BlankMeterEntry;
            }
            else if (SourceInfoList.Count == 1)
            {
                // A lone source goes to the left plot when its XPos is zero or below, and to the
                // right plot otherwise.
                if (SourceInfoList[0].XPos <= 0)
                {
                    sourceExists[0] = true;
                    m_meterList[0] = SourceInfoList[0].FirstMeter;
                    sourceExists[1] = false;
                    m_meterList[1] = MeterEntry.BlankMeterEntry;
                }
                else
                {
                    sourceExists[0] = false;
                    m_meterList[0] = MeterEntry.BlankMeterEntry;
                    sourceExists[1] = true;
                    m_meterList[1] = SourceInfoList[0].FirstMeter;
                }
            }
            else
            {
                // With two or more sources, the one with the smallest XPos feeds plot 0 and the
                // one with the largest feeds plot 1; ties keep the earlier entry because the
                // comparisons are strict.
                MeterGraphPrepareEventArgs.SourceInfo leftmost = null, rightmost = null;
                foreach (var info in SourceInfoList)
                {
                    if (leftmost == null || info.XPos < leftmost.XPos)
                        leftmost = info;
                    if (rightmost == null || info.XPos > rightmost.XPos)
                        rightmost = info;
                }

                // The same object is both extremes only when every XPos is equal; then the first
                // two list entries are used in list order.
                if (leftmost == rightmost)
                {
                    sourceExists[0] = true;
                    m_meterList[0] = SourceInfoList[0].FirstMeter;
                    sourceExists[1] = true;
                    m_meterList[1] = SourceInfoList[1].FirstMeter;
                }
                else
                {
                    if (leftmost != null)
                    {
                        sourceExists[0] = true;
                        m_meterList[0] = leftmost.FirstMeter;
                    }
                    else
                    {
                        sourceExists[0] = false;
                        m_meterList[0] = MeterEntry.BlankMeterEntry;
                    }

                    if (rightmost != null)
                    {
                        sourceExists[1] = true;
                        m_meterList[1] = rightmost.FirstMeter;
                    }
                    else
                    {
                        sourceExists[1] = false;
                        m_meterList[1] = MeterEntry.BlankMeterEntry;
                    }
                }
            }

            // A new array reference is stored, so the dependency property registers a change.
            SourceExists = sourceExists;
        }

        public static readonly DependencyProperty SourceExistsProperty = DependencyProperty.Register(
            "SourceExists", typeof(bool[]), typeof(FileTokenRegistryTree), new PropertyMetadata(Enumerable.Repeat(false, MaxPlots).ToArray()));

        public static readonly DependencyProperty UserSlotIndexProperty = DependencyProperty.Register(
            "UserSlotIndex", typeof(int), typeof(FileTokenRegistryTree), new PropertyMetadata(default(int)));

        /// <summary>
        /// Toggling DifferenceMode rescales the vertical range through UpdateGraphRange.
        /// </summary>
        public static readonly DependencyProperty DifferenceModeProperty = DependencyProperty.Register(
            "DifferenceMode", typeof(bool), typeof(FileTokenRegistryTree), new PropertyMetadata(default(bool), (o, args) => ((FileTokenRegistryTree)o).UpdateGraphRange()));
        #endregion

        public FileTokenRegistryTree()
        {
            InitializeComponent();
            Plots = new[] { xaml_polyline_plot1, xaml_polyline_plot2 };
            m_meterList = Enumerable.Repeat(MeterEntry.BlankMeterEntry, MaxPlots).ToArray();
            // Sets m_graphHeightRange before the first draw; it starts at 0, and ValueToY divides
            // by it.
            UpdateGraphRange();
        }
        
        #region Dependency property bindings
        public List<double> SlotFreqs
        {
            get { return (List<double>)GetValue(SlotFreqsProperty); }
            set { SetValue(SlotFreqsProperty, value); }
        }
        public List<MeterGraphPrepareEventArgs.SourceInfo> SourceInfoList
        {
            get { return (List<MeterGraphPrepareEventArgs.SourceInfo>)GetValue(SourceInfoListProperty); }
            set { SetValue(SourceInfoListProperty, value); }
        }

        public bool[] SourceExists
        {
            get { return (bool[])GetValue(SourceExistsProperty); }
            set { SetValue(SourceExistsProperty, value); }
        }

        public int UserSlotIndex
        {
            get { return (int)GetValue(UserSlotIndexProperty); }
            set { SetValue(UserSlotIndexProperty, value); }
        }

        public bool DifferenceMode
        {
            get { return (bool)GetValue(DifferenceModeProperty); }
            set { SetValue(DifferenceModeProperty, value); }
        }

        /// <summary>
        /// In both modes the graph bottom is -60. Spectrum mode spans -60..0, so 0 is at the top.
        /// Difference mode spans -60..+60, so 0 sits at mid-height, where DrawDifference closes its
        /// curve.
        /// </summary>
        private void UpdateGraphRange()
        {
            if (DifferenceMode)
            {
                m_graphMinValue = -60;
                m_graphHeightRange = 120;
            }
            else
            {
                m_graphMinValue = -60;
                m_graphHeightRange = 60;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The timer is static, so each instance subscribes while loaded and unsubscribes on
        /// unload; otherwise the static timer's event would keep redrawing and holding the unloaded
        /// control.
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
            SetUserFrequency(e.GetPosition(xaml_grid_graph));
        }

        private void OnGraphTouchDown(object sender, TouchEventArgs e)
        {
            SetUserFrequency(e.GetTouchPoint(xaml_grid_graph).Position);
        }

        private void SetUserFrequency(Point position)
        {
            if (FftViewModel != null)
            {
                // Inverse of the x mapping: a pointer at half of GraphWidth gives 10^(1.301 +
                // 3*0.5) ≈ 632.5.
                FftViewModel.UserFreq.RequestSetInServer(Math.Pow(10, Math.Log10(XAxisMinFreq) + Math.Log10(XAxisMaxFreq / XAxisMinFreq) * position.X / GraphWidth));
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                // The call with this label is paired with DisconnectDialog in finally, so the pair
                // stays balanced even if drawing throws.
                StoreEventArgsStubLoader.SplitStore("FftGraph.OnTimerTick");
                // Hidden instances skip drawing but stay subscribed to the timer.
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
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Returns an empty label when there is no view model or label list, or when the slot lies
        /// outside it.
        /// </summary>
        private string GetSlotLabel(int slot)
        {
            if (FftViewModel != null && FftViewModel.SlotFreqLabels != null && slot >= 0 && slot < FftViewModel.SlotFreqLabels.Count)
            {
                return FftViewModel.SlotFreqLabels[slot];
            }

            return string.Empty;
        }

        private double SlotToX(int slot)
        {
            return s_xVals[slot]*GraphWidth;
        }

        /// <summary>
        /// With min -60 and range 60, a value of -30 gives (1 - 0.5) * GraphHeight, the middle; 0
        /// gives the top and -60 the bottom.
        /// </summary>
        private double ValueToY(double value)
        {
            return (1 - ((value - m_graphMinValue) / m_graphHeightRange)) * GraphHeight;
        }

        /// <summary>
        /// Reads each slot of every present source, converts it to dB as 20·log10 of the meter
        /// value, builds the polyline, and tracks the highest value over both sources for the peak
        /// cursor.
        /// </summary>
        private void DrawSpectrum()
        {
            var x = s_firstVisibleSlot;
            // Starts at negative infinity so the first finite reading becomes the peak; it is
            // shared by both sources, so the peak cursor marks the higher curve.
            var left = double.NegativeInfinity;
            // One user-slot reading per source, left at negative infinity when that source is
            // absent.
            var userSlotVals = Enumerable.Repeat(double.NegativeInfinity, 2).ToArray();
            for (var i = 0; i < MaxPlots; i++)
            {
                Plots[i].Points.Clear();
                if (SourceExists[i])
                {
                    for (var xPix = s_firstPlotSlot; xPix <= s_lastPlotSlot; xPix++)
                    {
                        // The meter index is the entry's base MeterNum plus the slot.
                        var val = XAxisMinFreq * Math.Log10(EditorSerializerRegistryTree.LoadControl(m_meterList[i].MeterNum + xPix, (int)m_meterList[i].MeterType));
                        if (val > left)
                        {
                            left = val;
                            x = xPix;
                        }

                        if (xPix == UserSlotIndex && val > userSlotVals[i])
                        {
                            userSlotVals[i] = val;
                        }

                        Plots[i].Points.Add(new Point(SlotToX(xPix), ValueToY(val)));
                    }

                    // The two closing points lie 3 pixels outside the bottom corners, so the
                    // outline runs below the visible area back to the start.
                    Plots[i].Points.Add(new Point(GraphWidth + 3, GraphHeight + 3));
                    Plots[i].Points.Add(new Point(-3, GraphHeight + 3));
                }
            }

            PositionCursor(xaml_line_slotLine, xaml_line_slotHoriz, SlotToX(x), ValueToY(left), xaml_textBlock_freqLine, GetSlotLabel(x), left);
            // The user-slot label shows one dB line for each present source.
            PositionCursor(xaml_line_userSlotLine, xaml_line_userSlotHoriz, SlotToX(UserSlotIndex), ValueToY(userSlotVals[0]), xaml_textBlock_userSlotLine, GetSlotLabel(UserSlotIndex), SourceExists[0] ? userSlotVals[0] : (double?)null, SourceExists[1] ? userSlotVals[1] : (double?)null);
            // The second source's horizontal marker reuses the user-slot vertical line at the same
            // x.
            PositionCursor(xaml_line_userSlotLine, xaml_line_userSlotLine1, SlotToX(UserSlotIndex), ValueToY(userSlotVals[1]));
        }

        /// <summary>
        /// Plots compare minus reference in dB for each slot; the peak cursor follows the largest
        /// absolute difference, and the user cursor the value at UserSlotIndex.
        /// </summary>
        private void DrawDifference()
        {
            var x = s_firstVisibleSlot;
            var left = 0.0;
            var right = 0.0;
            foreach (var plot in Plots)
            {
                plot.Points.Clear();
            }

            if (SourceExists[m_referenceIndex] && SourceExists[m_compareIndex])
            {
                for (var xPix = s_firstPlotSlot; xPix <= s_lastPlotSlot; xPix++)
                {
                    var refVal = EditorSerializerRegistryTree.LoadControl(m_meterList[m_referenceIndex].MeterNum + xPix, (int)m_meterList[m_referenceIndex].MeterType);
                    var val = EditorSerializerRegistryTree.LoadControl(m_meterList[m_compareIndex].MeterNum + xPix, (int)m_meterList[m_compareIndex].MeterType);
                    double diff;
                    // Zero readings give an infinite result instead of a log of zero: both zero
                    // gives 0, only the reference zero gives +∞, and only the compare zero gives
                    // -∞.
                    if (refVal.Equals(0))
                    {
                        diff = val.Equals(0) ? 0 : double.PositiveInfinity;
                    }
                    else
                    {
                        // Example: reference 0.5 and compare 1.0 give 20*(0 - (-0.301)) = +6.02.
                        diff = val.Equals(0) ? double.NegativeInfinity : XAxisMinFreq * (Math.Log10(val) - Math.Log10(refVal));
                    }

                    // Sorted by magnitude, so a -12 beats a +6; the sign is kept for the label.
                    if (Math.Abs(diff) > Math.Abs(left))
                    {
                        left = diff;
                        x = xPix;
                    }

                    if (xPix == UserSlotIndex && Math.Abs(diff) > Math.Abs(right))
                    {
                        right = diff;
                    }

                    var point = new Point(SlotToX(xPix), ValueToY(diff));
                    // Both polylines get the same points, so the two curves draw on top of each
                    // other.
                    Plots[m_referenceIndex].Points.Add(point);
                    Plots[m_compareIndex].Points.Add(point);
                }

                // Only the reference curve is closed, along the mid-height 0 line.
                Plots[m_referenceIndex].Points.Add(new Point(GraphWidth + 3, 0.5 * GraphHeight));
                Plots[m_referenceIndex].Points.Add(new Point(-3, 0.5 * GraphHeight));
            }

            PositionCursor(xaml_line_slotLine, xaml_line_slotHoriz, SlotToX(x), ValueToY(left), xaml_textBlock_freqLine, GetSlotLabel(x), left);
            PositionCursor(xaml_line_userSlotLine, xaml_line_userSlotHoriz, SlotToX(UserSlotIndex), ValueToY(right), xaml_textBlock_userSlotLine, GetSlotLabel(UserSlotIndex), right);
        }

        private void PositionCursor(Line verticalLine, Line horizontalLine, double x, double y, TextBlock label = null, string text = "", double? firstValue = null, double? secondValue = null)
        {
            // Floor plus 0.5 puts the one-pixel lines on a pixel center; ConnectWindow also gets
            // the bounds 0.5 and GraphWidth - 0.5.
            x = TextFileInvokerStubLoader.ConnectWindow(Math.Floor(x) + 0.5, 0.5, GraphWidth - 0.5);
            y = TextFileInvokerStubLoader.ConnectWindow(Math.Floor(y) + 0.5, 0.5, GraphHeight - 0.5);
            verticalLine.X1 = x;
            verticalLine.X2 = x;
            verticalLine.Y1 = 0;
            verticalLine.Y2 = GraphHeight;
            horizontalLine.X1 = 0;
            horizontalLine.X2 = GraphWidth;
            horizontalLine.Y1 = y;
            horizontalLine.Y2 = y;

            if (label != null)
            {
                label.Text = text;
                if (firstValue != null)
                {
                    // Infinite readings show as ∞ or -∞; others show with one decimal, for example
                    // -12.3dB.
                    label.Text += Environment.NewLine + (double.IsNegativeInfinity(firstValue.Value) ? "-∞" : double.IsPositiveInfinity(firstValue.Value) ? "∞" : firstValue.Value.ToString("F1")) + "dB";
                }

                if (secondValue != null)
                {
                    label.Text += Environment.NewLine + (double.IsNegativeInfinity(secondValue.Value) ? "-∞" : double.IsPositiveInfinity(secondValue.Value) ? "∞" : secondValue.Value.ToString("F1")) + "dB";
                }

                // The label sits at the top when the cursor line leaves room above it, otherwise 4
                // pixels below the line. It sits right of the line unless that would cross the
                // right edge: with width 400 and label width 60, x 350 fails 350 < 332, so the
                // left margin becomes 286.
                var labelAtTop = y > label.ActualHeight + 8;
                var labelToRight = x < GraphWidth - label.ActualWidth - 8;
                label.Margin = new Thickness(
                    labelToRight ? x + 4 : x - label.ActualWidth - 4, 
                    labelAtTop ? 4 : y + 4, 
                    0, 
                    0);
            }
        }
        #endregion
    }
}
