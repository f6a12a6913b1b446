using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Linq;
using PRIRORA.MeterSlotsLib;
using Meters = PRIRORA.MeterSlotsLib.MeterSlots; // alias
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    ///     This is a graph that plots transfer function traces along with a coherence plot along the bottom.
    /// </summary>
    public partial class TransferFunctionGraph : FppoGraph
    {
        #region Plot types

        public enum PlotType
        {
            [Description("Magnitude")] Magnitude,
            [Description("Phase")] Phase
        }

        #endregion

        #region Constructor/destructor

        public TransferFunctionGraph()
        {
            InitializeComponent();

            // Called at construction, but the marker only gets its real position once layout has
            // given the grids their sizes.
            RebuildCoherenceBlankMarker();
        }

        #endregion

        #region Private data

        /// <summary>
        /// One timer is shared by every instance of this graph. Each instance subscribes its own
        /// Refresh handler.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer;

        // Magnitudes to be plotted are assumed
        private const double MagPlotYMin = -18.0;
        /// <summary>
        /// Magnitude axis spans -18 to +18 dB.
        /// </summary>
        private const double MagPlotYRange = 36.0;

        // Phases to be plotted are assumed
        private const double PhasePlotYMin = -180.0;
        /// <summary>
        /// Phase axis spans -180 to +180 degrees.
        /// </summary>
        private const double PhasePlotYRange = 360.0;

        // Coherences to be plotted are assumed
        private const double CohPlotYMin = 0.0;
        /// <summary>
        /// Coherence axis spans 0 to 1.
        /// </summary>
        private const double CohPlotYRange = 1.0;

        /// <summary>
        /// Sized for up to 320 plotted points. This must cover NumFppoVals.
        /// </summary>
        private readonly double[] _rawMainPlotValues = new double[320];
        private readonly double[] _rawCohPlotValues = new double[320];

        private int _numLines;

        static TransferFunctionGraph()
        {
            // Send priority makes the ticks run ahead of other queued dispatcher work.
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
            {
                Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                IsEnabled = true
            };
        }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty TypeOfPlotProperty = DependencyProperty.Register(
            nameof(TypeOfPlot), typeof(PlotType), typeof(TransferFunctionGraph),
            new PropertyMetadata(PlotType.Magnitude));

        public PlotType TypeOfPlot
        {
            get => (PlotType)GetValue(TypeOfPlotProperty);
            set => SetValue(TypeOfPlotProperty, value);
        }

        public static readonly DependencyProperty GridBrushProperty = DependencyProperty.Register(
            nameof(GridBrush), typeof(Brush), typeof(TransferFunctionGraph),
            new PropertyMetadata((Brush)new BrushConverter().ConvertFrom("#FF383838")));

        public Brush GridBrush
        {
            get => (Brush)GetValue(GridBrushProperty);
            set => SetValue(GridBrushProperty, value);
        }

        public static readonly DependencyProperty MainPlotBrushProperty = DependencyProperty.Register(
            nameof(MainPlotBrush), typeof(Brush), typeof(TransferFunctionGraph), new PropertyMetadata(Brushes.White));

        public Brush MainPlotBrush
        {
            get => (Brush)GetValue(MainPlotBrushProperty);
            set => SetValue(MainPlotBrushProperty, value);
        }

        public static readonly DependencyProperty CoherencePlotBrushProperty = DependencyProperty.Register(
            nameof(CoherencePlotBrush), typeof(Brush), typeof(TransferFunctionGraph),
            new PropertyMetadata(Brushes.Red));

        public Brush CoherencePlotBrush
        {
            get => (Brush)GetValue(CoherencePlotBrushProperty);
            set => SetValue(CoherencePlotBrushProperty, value);
        }

        /// <summary>
        /// Changing the source zeroes the main values, so readings from the old meters are not
        /// shown.
        /// </summary>
        public static readonly DependencyProperty MainPlotSourceInfoProperty = DependencyProperty.Register(
            nameof(MainPlotSourceInfo), typeof(List<MeterGraphPrepareEventArgs.SourceInfo>), typeof(TransferFunctionGraph),
            new PropertyMetadata(null, (d, e) => ((TransferFunctionGraph)d).ResetValues()));

        /// <summary>
        ///     This property describes the meters that supply the main plot values
        /// </summary>
        public List<MeterGraphPrepareEventArgs.SourceInfo> MainPlotSourceInfo
        {
            get => (List<MeterGraphPrepareEventArgs.SourceInfo>)GetValue(MainPlotSourceInfoProperty);
            set => SetValue(MainPlotSourceInfoProperty, value);
        }

        public static readonly DependencyProperty CoherencePlotSourceInfoProperty = DependencyProperty.Register(
            nameof(CoherencePlotSourceInfo), typeof(List<MeterGraphPrepareEventArgs.SourceInfo>), typeof(TransferFunctionGraph),
            new PropertyMetadata(null, (d, e) => ((TransferFunctionGraph)d).ResetCoherenceValues()));

        /// <summary>
        ///     This property describes the meters that supply the coherence plot values
        /// </summary>
        public List<MeterGraphPrepareEventArgs.SourceInfo> CoherencePlotSourceInfo
        {
            get => (List<MeterGraphPrepareEventArgs.SourceInfo>)GetValue(CoherencePlotSourceInfoProperty);
            set => SetValue(CoherencePlotSourceInfoProperty, value);
        }

        public static readonly DependencyProperty CoherenceBlankThreshProperty =
            DependencyProperty.Register(
                nameof(CoherenceBlankThresh), typeof(double), typeof(TransferFunctionGraph),
                new PropertyMetadata(1d, (d, e) => ((TransferFunctionGraph)d).RebuildCoherenceBlankMarker()));

        /// <summary>
        ///     This property specifies the coherence value below which the main
        ///     trace is blanked.
        /// </summary>
        public double CoherenceBlankThresh
        {
            get => (double)GetValue(CoherenceBlankThreshProperty);
            set => SetValue(CoherenceBlankThreshProperty, value);
        }

        public static readonly DependencyProperty ShowCoherenceProperty = DependencyProperty.Register(
            nameof(ShowCoherence), typeof(bool), typeof(TransferFunctionGraph), new PropertyMetadata(true));

        public bool ShowCoherence
        {
            get => (bool)GetValue(ShowCoherenceProperty);
            set => SetValue(ShowCoherenceProperty, value);
        }

        public static readonly DependencyProperty CoherencePlotRelativeSizeProperty =
            DependencyProperty.Register(
                nameof(CoherencePlotRelativeSize), typeof(double), typeof(TransferFunctionGraph),
                new PropertyMetadata(0.5, (d, e) => ((TransferFunctionGraph)d).UpdateCoherencePlotSize()));

        public double CoherencePlotRelativeSize
        {
            get => (double)GetValue(CoherencePlotRelativeSizeProperty);
            set => SetValue(CoherencePlotRelativeSizeProperty, value);
        }

        #endregion Dependency properties

        private double GraphHeight => GraphCanvas.ActualHeight;
        private double CohGraphHeight => CohPlotGrid.ActualHeight;
        private double GraphWidth => GraphCanvas.ActualWidth;

        /// <summary>
        /// Runs on every tick of the shared timer. Coherence values are collected first because
        /// DrawBlankInd reads them to decide blanking. DrawActualTrace only collects the main
        /// values, and DrawBlankInd then plots them.
        /// </summary>
        private void Refresh(object sender, EventArgs e)
        {
            if (IsVisible)
            {
                // If we are visible, collect the latest values and redraw here
                DrawCoherenceTrace();
                DrawActualTrace();
                DrawBlankInd();

                if (ShowCoherence) DrawCohTrace();
            }
        }

        // Convert the meter value to a y-value within the given height
        private double ScaleValue(double value, double min, double range, double height)
        {
            // WPF y grows downward, so the value is inverted. For magnitude with height h: 0 dB
            // gives (1 - 18/36) * h = 0.5h, -18 dB gives h (bottom) and +18 dB gives 0 (top).
            // Values outside the range land outside the canvas and are clipped.
            return (1.0 - (value - min) / range) * height;
        }

        // Function to get y magnitude value for plot
        private double GetMagnitudeYPlotValue(double value)
        {
            return ScaleValue(value, MagPlotYMin, MagPlotYRange, GraphHeight);
        }

        // Function to get y phase value for plot
        private double GetYPlotValue(double value)
        {
            return ScaleValue(value, PhasePlotYMin, PhasePlotYRange, GraphHeight);
        }

        // Function to get y coherence value for plot
        private double GetCoherenceYPlotValue(double value)
        {
            return ScaleValue(value, CohPlotYMin, CohPlotYRange, CohGraphHeight);
        }

        // Resets the main plot values
        private void ResetValues()
        {
            for (var i = 0; i < _rawMainPlotValues.Length; i++) _rawMainPlotValues[i] = 0.0;
        }

        // Resets the coherence plot values
        private void ResetCoherenceValues()
        {
            for (var i = 0; i < _rawCohPlotValues.Length; i++) _rawCohPlotValues[i] = 0.0;
        }

        /// <summary>
        ///     Collects plot data
        /// </summary>
        /// <param name="sourceInfo">source info to collect data from</param>
        /// <param name="plotValues">container to collect data in</param>
        /// <returns>true if values were collected; otherwise false</returns>
        private bool CollectValues(List<MeterGraphPrepareEventArgs.SourceInfo> sourceInfo, double[] plotValues)
        {
            // Avoid mishap with null reference
            if (sourceInfo == null || sourceInfo.Count == 0) return false;

            // Get some data about the first source
            var firstType = sourceInfo[0].FirstMeter.MeterType;
            var firstNum = sourceInfo[0].FirstMeter.MeterNum;
            var numMeters = sourceInfo[0].NumMeters;

            // Query up to the number of points displayed to get the latest raw data
            for (var i = 0; i < NumFppoVals; i++)
                if (i < numMeters)
                {
                    var d = Meters.GetRawDspMeterValueByIndex(firstNum + i, firstType);
                    // A NaN reading is plotted as 0 instead of breaking the polyline geometry.
                    plotValues[i] = double.IsNaN(d) ? 0.0 : d;
                }
                else
                {
                    // Points beyond the source's meter count are zeroed, so stale values from an
                    // earlier, larger source do not persist.
                    plotValues[i] = 0.0;
                }

            // Success
            return true;
        }

        private void DrawActualTrace()
        {
            var sourceInfo = MainPlotSourceInfo;
            if (!CollectValues(sourceInfo, _rawMainPlotValues))
                ResetValues();
        }

        private void DrawCoherenceTrace()
        {
            var sourceInfo = CoherencePlotSourceInfo;
            if (!CollectValues(sourceInfo, _rawCohPlotValues))
                ResetCoherenceValues();
        }

        /// <summary>
        /// Returns the polyline at index, adding new empty polylines to MainPlotGrid as needed so
        /// that children are created on demand.
        /// </summary>
        private Polyline GetPolyline(int index)
        {
            if (index >= MainPlotGrid.Children.Count)
                // more polylines are needed then we currently have
                for (var i = 0; i <= index - MainPlotGrid.Children.Count; i++)
                    MainPlotGrid.Children.Add(new Polyline
                        { ClipToBounds = true, Points = new PointCollection() });

            return MainPlotGrid.Children[index] as Polyline;
        }

        /// <summary>
        /// Draws the main trace split into separate polylines, with a gap wherever coherence is
        /// below CoherenceBlankThresh. For example, points with coherence high, low, high produce
        /// two polylines (0 and 1), and _numLines becomes 2. Polylines are reused from one refresh
        /// to the next, so any left over from a previous refresh must be emptied at the end.
        /// </summary>
        private void DrawBlankInd()
        {
            var polylineIndex = 0;
            // Indicating whether the last point was blank or not
            var lastWasBlank = false;

            // Get first line from the canvas
            var polyline = GetPolyline(polylineIndex);
            if (polyline == null) return;
            polyline.Points.Clear();
            polyline.Stroke = MainPlotBrush;

            // Process actual points
            for (var i = 0; i < NumFppoVals; i++)
                if (_rawCohPlotValues[i] < CoherenceBlankThresh)
                {
                    lastWasBlank = true;
                }
                else
                {
                    // We get here if this point is not flagged as blank
                    if (lastWasBlank)
                    {
                        // Last point was blank, switch to a new line for this point
                        lastWasBlank = false;
                        // If the trace starts with blank points, polyline 0 stays empty and
                        // drawing starts at index 1.
                        polyline = GetPolyline(++polylineIndex);
                        if (polyline == null) return;
                        polyline.Points.Clear();
                        polyline.Stroke = MainPlotBrush;
                    }

                    // Draw this point
                    var x = GetXPlotValue(i, GraphWidth);
                    var y = TypeOfPlot == PlotType.Magnitude
                        ? GetMagnitudeYPlotValue(_rawMainPlotValues[i])
                        : GetYPlotValue(_rawMainPlotValues[i]);
                    polyline.Points.Add(new Point(x, y));
                }

            // Clear additional polylines on the canvas, if need be
            var firstExtraPolyline = polylineIndex + (polyline.Points.Count == 0 ? 0 : 1);
            // _numLines is the number of polylines in use after the previous draw. Only the ones
            // used then and not used now need clearing.
            var lastExtraPolyline = _numLines - 1;
            if (lastExtraPolyline < MainPlotGrid.Children.Count)
                for (var i = firstExtraPolyline; i <= lastExtraPolyline; i++)
                    (MainPlotGrid.Children[i] as Polyline)?.Points.Clear();

            // Remember how many polylines are in use, so the next draw knows what to clear.
            _numLines = firstExtraPolyline;
        }

        private void DrawCohTrace()
        {
            // Rebuild the coherence trace
            CohTrace.Clear();
            // Plots the full array length, not just NumFppoVals, so entries that are never filled
            // sit at 0.
            for (var i = 0; i < _rawCohPlotValues.Length; i++)
                CohTrace.Add(new Point(GetXPlotValue(i, GraphWidth), GetCoherenceYPlotValue(_rawCohPlotValues[i])));
        }

        // Position the coherence blank threshold marker
        private void RebuildCoherenceBlankMarker()
        {
            // Centers the marker grid vertically on the threshold's y position. Floor snaps it to
            // a whole pixel.
            var y = GetCoherenceYPlotValue(CoherenceBlankThresh);
            y = Math.Floor(y - 0.5 * CohBlankMarkerGrid.ActualHeight);
            // The fixed left and right margins inset the marker line horizontally.
            CohBlankMarkerGrid.Margin = new Thickness(18, y, 16, 0);
        }

        private void UpdateCoherencePlotSize()
        {
            // For example, a 300-pixel graph with the default size of 0.5 gives a 150-pixel
            // coherence area. The divider grid and the plot grid are kept the same height so the
            // gridlines line up with the trace.
            var h = GraphHeight * CoherencePlotRelativeSize;
            DivideGridCoherenceRow.Height = h;
            CohPlotGrid.Height = h;
        }

        #region events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Removing the handler before adding it keeps a single subscription, even if
                // Loaded fires more than once or OnIsVisibleChanged has already attached it.
                s_refreshTimer.Tick -= Refresh;
                s_refreshTimer.Tick += Refresh;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null) s_refreshTimer.Tick -= Refresh;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // In any given state disconnect the tick event and re-reregister if we are visible
                s_refreshTimer.Tick -= Refresh;

                if (IsVisible)
                {
                    // Connect and then refresh the marker
                    s_refreshTimer.Tick += Refresh;
                    RebuildCoherenceBlankMarker();
                }
                else
                {
                    // Clear the traces
                    ResetValues();
                    ResetCoherenceValues();
                    DrawBlankInd();
                    DrawCohTrace();
                }
            }
        }

        /// <summary>
        /// A resize changes both the coherence area height and the x/y scaling of the main trace.
        /// </summary>
        private void OnGraphContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCoherencePlotSize();
            DrawBlankInd();
        }

        /// <summary>
        /// The coherence trace and the threshold marker are scaled to CohPlotGrid's height, so both
        /// need redrawing when it resizes.
        /// </summary>
        private void OnCohPlotGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawCohTrace();
            RebuildCoherenceBlankMarker();
        }

        private void OnCohBlankMarkerGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RebuildCoherenceBlankMarker();
        }

        #endregion
    }
}
