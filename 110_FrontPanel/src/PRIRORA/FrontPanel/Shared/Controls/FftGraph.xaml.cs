/*
 * Draws one or two spectrum curves, plus a maximum-value crosshair and a user-chosen crosshair,
 * from the readings of an FFT analyser view model. Attaching a view model subscribes to its
 * history. New values are marshalled onto the dispatcher, turned from dB into pixel points and
 * written into the Polyline pairs. The same pass finds the peak slot and repositions the
 * crosshairs and their text. The stored `values`, the dB range fields and the max-value fields are
 * shared by the plotting, overlay and user-crosshair methods. Each of those methods reads the
 * range fields, so `InitRangeValues` has to run before any of them draws.
 */
namespace PRIRORA.FrontPanel.Shared.Controls {
    using System;
    using PRIRORA.UtilsLib.Ranges;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    
    using PRIRORA.Effects.ViewModels.Tools;
    using PRIRORA.NetworkTypes;
    using System.Windows.Shapes;

    /// <Summary>
    /// Interaction logic for FftGraph
    /// </Summary>

    public partial class FftGraph : FppoGraph {
        /// <summary>
        /// Half-opaque brush whose colour is the average colour of the centre-left heat map; it is
        /// built once for the whole type in the static constructor.
        /// </summary>
        public static readonly SolidColorBrush CentreLeftBrush;

        public static readonly SolidColorBrush RightBrush;

        /// <summary>
        /// The two curves, indexed 0 for centre-left and 1 for right; in difference mode both hold
        /// the same points.
        /// </summary>
        private readonly Polyline[] plots;

        /// <summary>
        /// Last readings drawn. `UpdateValues` falls back to these when it is called without new
        /// values, and the user crosshair reads from them.
        /// </summary>
        private FftAnalyserValues values;

        #region Private Fields
        private const int BothPlots = 0;
        /// <summary>
        /// Selects the crosshair label: 0 (BothPlots) means both curves share the peak, 1 means
        /// centre-left, 2 means right. These are not indexes into `plots`.
        /// </summary>
        private int maxValuesPlotIndex;
        private int maxValuesIndex;
        private double maxValue;
        private int centreLeftMaxValuesIndex;
        private int rightMaxValuesIndex;
        /// <summary>
        /// Bottom of the visible dB scale. Together with `rangeDb` it maps dB to pixels, and both
        /// are set only by `InitRangeValues`.
        /// </summary>
        private double _rangeMinDb;
        private double rangeDb;
        private FftAnalyserViewModel viewModel = null;
        private FftAnalyserHistory viewModelHistory = null;
        /// <summary>
        /// Peak trackers start at negative infinity so that any real reading beats them. If both
        /// sources are missing, both stay equal and the peak counts as shared.
        /// </summary>
        private double centreLeftMaxValue = double.NegativeInfinity;
        private double rightMaxValue = double.NegativeInfinity;
        #endregion Private Fields

        #region Static Constructors
        static FftGraph() {
            // The brushes are frozen after creation, which makes them immutable and usable from
            // any thread, so one instance can serve every graph.
            CentreLeftBrush = new SolidColorBrush(FftAnalyserViewModel.GetHeatMap(FftAnalyserDisplay.CentreLeft).GetAverageColour()) { Opacity = 0.5 };
            RightBrush = new SolidColorBrush(FftAnalyserViewModel.GetHeatMap(FftAnalyserDisplay.Right).GetAverageColour()) { Opacity = 0.5 };

            CentreLeftBrush.Freeze();
            RightBrush.Freeze();
        }
        #endregion Static Constructors

        #region Public Constructors
        public FftGraph() {
            this.InitializeComponent();

            // Must follow InitializeComponent, because `centreLeftPlot` and `rightPlot` are
            // created by the XAML load.
            this.plots = new Polyline[] { this.centreLeftPlot, this.rightPlot };

            // Sets the dB range before any event handler can draw, because ConvertDbToYPixels
            // divides by `rangeDb`.
            this.InitRangeValues();

            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnLoaded;
            this.DataContextChanged += this.OnDataContextChanged;
            // Attaches to a view model that may already be in the DataContext. Loaded and
            // DataContextChanged repeat this, and the equality check in InitViewModel makes the
            // repeat harmless.
            this.InitViewModel(this.DataContext as FftAnalyserViewModel);
        }
        #endregion Public Constructors

        #region Public Properties  =======================================

        private Polyline[] Plots {
            get { return this.plots; }
        }

        private double GraphHeight {
            // ActualHeight and ActualWidth are 0 until the graph element has been laid out, so
            // drawing before layout collapses every point onto the edge.
            get { return this.graph.ActualHeight; }
        }

        private double GraphWidth {
            get { return this.graph.ActualWidth; }
        }
        #endregion Public Properties

        #region Dependency Properties for Configuration

        #region CentreLeftPlotExists

        public bool CentreLeftSourceExists {
            get { return (bool)this.GetValue(CentreLeftSourceExistsProperty); }
            set { this.SetValue(CentreLeftSourceExistsProperty, value); }
        }

        /// <summary>
        /// Toggling a source redraws from the stored `values` instead of waiting for the next
        /// history update.
        /// </summary>
        public static readonly DependencyProperty CentreLeftSourceExistsProperty =
                DependencyProperty.Register("CentreLeftSourceExists", typeof(bool), typeof(FftGraph), new PropertyMetadata(false, (o, e) => ((FftGraph)o).UpdateValues()));

        #endregion CentreLeftPlotExists

        #region RightPlotExists

        public bool RightSourceExists {
            get { return (bool)this.GetValue(RightSourceExistsProperty); }
            set { this.SetValue(RightSourceExistsProperty, value); }
        }

        public static readonly DependencyProperty RightSourceExistsProperty =
                DependencyProperty.Register("RightSourceExists", typeof(bool), typeof(FftGraph), new PropertyMetadata(false, (o, e) => ((FftGraph)o).UpdateValues()));

        #endregion RightPlotExists

        #region SlotIndex

        /// <summary>
        /// The fppo slot to show a crosshairs value for.
        /// </summary>
        public int UserSlotIndex {
            get { return (int)this.GetValue(UserSlotIndexProperty); }
            set { this.SetValue(UserSlotIndexProperty, value); }
        }

        /// <summary>
        /// Moving the user slot only repositions the user crosshair; the curves and the peak are
        /// left alone.
        /// </summary>
        public static readonly DependencyProperty UserSlotIndexProperty =
                DependencyProperty.Register("UserSlotIndex", typeof(int), typeof(FftGraph), new PropertyMetadata(0, (o, e) => ((FftGraph)o).SetUserValuePositionVisible()));

        #endregion SlotIndex

        #region Crosshairs Label Text 1

        public string CrosshairsLabel1 {
            get { return (string)this.GetValue(CrosshairsLabel1Property); }
            set { this.SetValue(CrosshairsLabel1Property, value); }
        }

        public static readonly DependencyProperty CrosshairsLabel1Property =
                DependencyProperty.Register("CrosshairsLabel1", typeof(string), typeof(FftGraph), new PropertyMetadata(string.Empty, (o, e) => ((FftGraph)o).UpdateCrossHairs()));

        #endregion Crosshairs Label 1 Text

        #region Crosshairs Label Text 2

        public string CrosshairsLabel2 {
            get { return (string)this.GetValue(CrosshairsLabel2Property); }
            set { this.SetValue(CrosshairsLabel2Property, value); }
        }

        public static readonly DependencyProperty CrosshairsLabel2Property =
                DependencyProperty.Register("CrosshairsLabel2", typeof(string), typeof(FftGraph), new PropertyMetadata(string.Empty, (o, e) => ((FftGraph)o).UpdateCrossHairs()));

        #endregion Crosshairs Label 2 Text

        #region PlotSourceDifferenceProperty

        public bool PlotSourceDifference {
            get { return (bool)this.GetValue(PlotSourceDifferenceProperty); }
            set { this.SetValue(PlotSourceDifferenceProperty, value); }
        }

        public static readonly DependencyProperty PlotSourceDifferenceProperty =
                DependencyProperty.Register("PlotSourceDifference", typeof(bool), typeof(FftGraph), new PropertyMetadata(false, (o, e) => ((FftGraph)o).RebuildGraph()));

        /// <summary>
        /// Switching between the difference view and the per-source view changes the dB scale, so
        /// the range is reset before the curves are recomputed.
        /// </summary>
        private void RebuildGraph() {
            this.InitRangeValues();
            this.UpdateValues();
        }

        #endregion PlotSourceDifferenceProperty

        #region MeterBridgeDisplayModeProperty

        public bool MeterBridgeDisplayMode {
            get { return (bool)this.GetValue(MeterBridgeDisplayModeProperty); }
            set { this.SetValue(MeterBridgeDisplayModeProperty, value); }
        }

        /// <summary>
        /// The property is registered under a name that differs from the CLR wrapper, and the
        /// callback acts only when the value becomes true.
        /// </summary>
        public static readonly DependencyProperty MeterBridgeDisplayModeProperty =
                DependencyProperty.Register("DisplayGraphTitleKeys", typeof(bool), typeof(FftGraph), new PropertyMetadata(false, (o, e) => ((FftGraph)o).MeterBridgeMode()));

        /// <summary>
        /// Hides the axis labels and both value boxes. It also stops hit testing, so taps and
        /// clicks no longer move the user crosshair.
        /// </summary>
        private void MeterBridgeMode() {
            if (this.MeterBridgeDisplayMode) {
                this.yAxisLabelColumn.Width = new GridLength(0);
                this.leftGridLabels.Visibility = Visibility.Hidden;
                this.bottomGridLabels.Visibility = Visibility.Hidden;
                this.maxValuesTextBox.Visibility = Visibility.Hidden;
                this.userValuesTextBox.Visibility = Visibility.Hidden;

                this.IsHitTestVisible = false;
            }
        }

        #endregion MeterBridgeDisplayModeProperty

        #region CrossHairLineStrokeThickness

        public double CrossHairLineStrokeThickness {
            get { return (double)this.GetValue(CrossHairLineStrokeThicknessProperty); }
            set { this.SetValue(CrossHairLineStrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty CrossHairLineStrokeThicknessProperty =
                DependencyProperty.Register("CrossHairLineStrokeThickness", typeof(double), typeof(FftGraph), new PropertyMetadata(1.0, (o, e) => ((FftGraph)o).ApplyCrossHairLineStrokeThickness()));

        /// <summary>
        /// Applies one thickness to all five crosshair lines, both the max lines and the user
        /// lines.
        /// </summary>
        private void ApplyCrossHairLineStrokeThickness() {
            this.userValuesCrossHairV.StrokeThickness = this.CrossHairLineStrokeThickness;
            this.userValuesCrossHairH.StrokeThickness = this.CrossHairLineStrokeThickness;
            this.userValuesDynamicPlotIndexCrossHairH.StrokeThickness = this.CrossHairLineStrokeThickness;
            this.maxValuesCrossHairH.StrokeThickness = this.CrossHairLineStrokeThickness;
            this.maxValuesCrossHairV.StrokeThickness = this.CrossHairLineStrokeThickness;
        }

        #endregion CrossHairLineStrokeThicknessProperty

        #region UserValuesStringProperty

        /// <summary>
        /// Holds a copy of the user crosshair text, which UpdateCrossHair writes, so it can be
        /// bound elsewhere.
        /// </summary>
        public string UserValuesString {
            get { return (string)this.GetValue(UserValuesStringProperty); }
            set { this.SetValue(UserValuesStringProperty, value); }
        }

        public static readonly DependencyProperty UserValuesStringProperty =
                DependencyProperty.Register("UserValuesString", typeof(string), typeof(FftGraph));

        #endregion UserValuesStringProperty

        #region MaxValuesStringProperty

        /// <summary>
        /// Holds a copy of the max crosshair text, which UpdateCrossHair writes.
        /// </summary>
        public string MaxValuesString {
            get { return (string)this.GetValue(MaxValuesStringProperty); }
            set { this.SetValue(MaxValuesStringProperty, value); }
        }

        public static readonly DependencyProperty MaxValuesStringProperty =
                DependencyProperty.Register("MaxValuesString", typeof(string), typeof(FftGraph));

        #endregion MaxValuesStringProperty

        #region GraphGridFontSizeProperty
        public double GraphGridFontSize {
            get { return (double)this.GetValue(GraphGridFontSizeProperty); }
            set { this.SetValue(GraphGridFontSizeProperty, value); }
        }

        /// <summary>
        /// Defaults to 8. There is no change callback, and nothing in this class reads the value.
        /// </summary>
        public static readonly DependencyProperty GraphGridFontSizeProperty =
                DependencyProperty.Register("GraphGridFontSize", typeof(double), typeof(FftGraph), new PropertyMetadata(8.0));

        #endregion GraphGridFontSizeProperty

        #endregion Dependency Properties for Configuration

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e) {
            this.InitViewModel(this.DataContext as FftAnalyserViewModel);
        }

        /// <summary>
        /// Passing null detaches every view model and history handler, so the view model does not
        /// keep an unloaded control referenced through its events. Loaded reattaches them.
        /// </summary>
        private void OnUnLoaded(object sender, RoutedEventArgs e) {
            this.InitViewModel(null);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.InitViewModel(this.DataContext as FftAnalyserViewModel);
        }
        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// The early return stops a second subscription when Loaded, DataContextChanged and the
        /// constructor deliver the same view model. After any swap, the history is re-synced, and
        /// with a null view model that removes the history handlers too.
        /// </summary>
        private void InitViewModel(FftAnalyserViewModel vm) {
            if (this.viewModel == vm) {
                return;
            }

            if (this.viewModel != null) {
                this.viewModel.HistoryChanged -= this.OnViewModelHistoryChanged;
            }

            this.viewModel = vm;

            if (this.viewModel != null) {
                this.viewModel.HistoryChanged += this.OnViewModelHistoryChanged;
            }

            this.OnViewModelHistoryChanged();
        }

        private void OnViewModelHistoryChanged() {
            this.SetViewModelHistory(this.viewModel?.History);
        }

        /// <summary>
        /// Moves both history handlers from the old history to the new one. A non-null history is
        /// redrawn immediately from its most recent values, while a null one leaves the curves as
        /// they are.
        /// </summary>
        private void SetViewModelHistory(FftAnalyserHistory history) {
            if (this.viewModelHistory == history) {
                return;
            }

            if (this.viewModelHistory != null) {
                this.viewModelHistory.NewValuesWritten -= this.OnNewHistoryValues;
                this.viewModelHistory.Cleared -= this.OnHistoryCleared;
            }

            this.viewModelHistory = history;

            if (this.viewModelHistory != null) {
                this.viewModelHistory.NewValuesWritten += this.OnNewHistoryValues;
                this.viewModelHistory.Cleared += this.OnHistoryCleared;
                this.ViewModelHistoryHasChanged();
            }
        }

        private void OnGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.UpdateGraphCrossHairHitTest(e.GetPosition(this.graph));
        }

        private void OnGraphTouchDown(object sender, TouchEventArgs e) {
            this.UpdateGraphCrossHairHitTest(e.GetTouchPoint(this.graph).Position);
        }

        /// <summary>
        /// Maps the pixel X logarithmically: X=0 gives 20, the right edge gives 20×1000 = 20000,
        /// and mid-width gives 20×√1000 ≈ 632. The result is sent to the server as the user value,
        /// not set locally.
        /// </summary>
        private void UpdateGraphCrossHairHitTest(Point mouse) {
            // mouse is relative to the graph object, and in pixel width coordinates.
            this.viewModel?.UserFreq.RequestSetInServer(Math.Pow(10, (Math.Log10(20) + Math.Log10(1000) * mouse.X / this.GraphWidth)));
        }
        #region Functions for converting between various representations of sample value, pixel coordinates, etc

        /// <summary>
        /// Difference mode shows −60…+60 dB (range 120), so 0 dB sits at mid-height. Otherwise the
        /// scale is −60…0 dB (range 60), with 0 dB at the top.
        /// </summary>
        private void InitRangeValues() {
            if (this.PlotSourceDifference) {
                this._rangeMinDb = -60;
                this.rangeDb = 60 - this._rangeMinDb;
            } else {
                this._rangeMinDb = -60;
                this.rangeDb = 0 - this._rangeMinDb;
            }
        }

        private void UpdateCrossHairs() {
            this.UpdateGraphOverlay();
            this.SetUserValuePositionVisible();
        }

        /// <summary>
        /// Redraws from the latest history entry, because the history handlers skip updates while
        /// the control is hidden.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.ViewModelHistoryHasChanged();
        }

        /// <summary>
        /// Updates are only queued while visible. They are posted through the Dispatcher at Send
        /// priority so they run on the control's own thread ahead of other queued work.
        /// </summary>
        private void OnHistoryCleared() {
            if (this.IsVisible) {
                this.Dispatcher.BeginInvoke(this.ViewModelHistoryHasChanged, System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// The captured `newValues` is passed on directly, so the posted call draws exactly the
        /// readings that were written.
        /// </summary>
        private void OnNewHistoryValues(FftAnalyserValues newValues) {
            if (this.IsVisible) {
                this.Dispatcher.BeginInvoke(() => this.UpdateValues(newValues), System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        private void ViewModelHistoryHasChanged() {
            // Clearing `values` first means that an empty history reaches UpdateValues as null in
            // both places. The curves are then cleared instead of being redrawn from stale data.
            this.values = null;
            this.UpdateValues(this.viewModelHistory?.MostRecentValues?.Values);
        }

        /// <summary>
        /// With no argument, the stored `values` are redrawn, which is the path used by property
        /// callbacks. Either way, the readings used become the new `values` for the crosshairs.
        /// </summary>
        private void UpdateValues(FftAnalyserValues newValues = null) {
            FftAnalyserValues recentValues = newValues ?? this.values;

            this.maxValuesIndex = this.FirstVisibleSlot;
            if (this.PlotSourceDifference) {
                this.maxValuesPlotIndex = BothPlots;
                // A start of 0 matches the absolute-value comparison in
                // CrossoverPlotUpdateMaxValue: the first slot whose magnitude exceeds 0 takes
                // over.
                this.maxValue = 0;
                this.CrossoverPlotUpdateMaxValue(recentValues?.GetDbValues(FftAnalyserDisplay.RightLeftDifference), ref this.maxValuesIndex, ref this.maxValue);
            } else {
                this.centreLeftMaxValuesIndex = this.FirstVisibleSlot;
                this.rightMaxValuesIndex = this.FirstVisibleSlot;
                this.centreLeftMaxValue = double.NegativeInfinity;
                this.rightMaxValue = double.NegativeInfinity;

                if (this.CentreLeftSourceExists) {
                    this.UpdatePlot(0, recentValues?.GetDbValues(FftAnalyserDisplay.CentreLeft), ref this.centreLeftMaxValuesIndex, ref this.centreLeftMaxValue);
                } else {
                    // A missing source leaves its curve empty, and its max stays at negative
                    // infinity so it can never win the comparison below.
                    this.Plots[0].Points.Clear();
                }

                if (this.RightSourceExists) {
                    this.UpdatePlot(1, recentValues?.GetDbValues(FftAnalyserDisplay.Right), ref this.rightMaxValuesIndex, ref this.rightMaxValue);
                } else {
                    this.Plots[1].Points.Clear();
                }

                // Equal peaks, including both at negative infinity, count as shared and take the
                // centre-left slot. Otherwise the larger peak's slot and label selector win, for
                // example centre-left −12 against right −9 picks 2 with the right slot.
                if (this.centreLeftMaxValue.Equals(this.rightMaxValue)) {
                    this.maxValuesPlotIndex = BothPlots;
                    this.maxValuesIndex = this.centreLeftMaxValuesIndex;
                    this.maxValue = this.centreLeftMaxValue;
                } else if (this.centreLeftMaxValue < this.rightMaxValue) {
                    this.maxValuesPlotIndex = 2;
                    this.maxValuesIndex = this.rightMaxValuesIndex;
                    this.maxValue = this.rightMaxValue;
                } else {
                    this.maxValuesPlotIndex = 1;
                    this.maxValuesIndex = this.centreLeftMaxValuesIndex;
                    this.maxValue = this.centreLeftMaxValue;
                }
            }

            this.values = recentValues;
            this.UpdateGraphOverlay();
            this.SetUserValuePositionVisible();
        }

        private string ConvertToFreq(int fppoIndex) {
            FftAnalyserViewModel vm = this.viewModel;
            // Indexes that fall outside the view model's label list, or a missing list, produce an
            // empty string instead of throwing.
            if (vm?.SlotFreqLabels != null && fppoIndex >= 0 && fppoIndex < vm.SlotFreqLabels.Count) {
                return vm.SlotFreqLabels[fppoIndex];
            }

            return string.Empty;
        }

        /// <summary>
        /// Linear dB-to-pixel map with the top of the range at Y=0. On the −60…0 scale with height
        /// 200, −30 dB gives (1 − 30/60)×200 = 100, 0 dB gives 0 and −60 dB gives 200. Values
        /// outside the range land outside the graph, and negative infinity gives positive infinity.
        /// </summary>
        private double ConvertDbToYPixels(double db) {
            return (1 - (db - this._rangeMinDb) / this.rangeDb) * this.GraphHeight;
        }

        /// <summary>
        /// Update the curves representing input sample values for fppo. 
        /// </summary>
        private void UpdatePlot(int plotIndex, double[] result, ref int maxValuesIndex, ref double maxValueDb) {
            this.Plots[plotIndex].Points.Clear();
            // Readings whose length differs from NumFppoVals are ignored, and the curve is left
            // empty.
            if (result != null && result.Length == this.NumFppoVals) {


                for (int fppo = this.FirstPlotSlot; fppo <= this.LastPlotSlot; fppo++) {
                    double resultValue = result[fppo];
                    // Strict '>' keeps the first slot on ties. If every value is negative
                    // infinity, the caller's starting index stays as it was.
                    if (resultValue > maxValueDb) {
                        maxValueDb = resultValue;
                        maxValuesIndex = fppo;
                    }
                    this.Plots[plotIndex].Points.Add(new Point(
                            this.GetXPlotValue(fppo, this.GraphWidth),
                            this.ConvertDbToYPixels(resultValue)));
                }
                // Two extra points just beyond the bottom-right and bottom-left corners close the
                // outline below the visible area, so a filled shape would not show a closing edge.
                this.Plots[plotIndex].Points.Add(new Point(this.GraphWidth + 3, this.GraphHeight + 3));
                this.Plots[plotIndex].Points.Add(new Point(-3, this.GraphHeight + 3));
            }
        }

        /// <summary>
        /// Update the curve(s? representing input sample values for fppo. 
        /// </summary>
        private void CrossoverPlotUpdateMaxValue(double[] result, ref int maxValuesIndex, ref double maxValueDb) {
            // Both curves are cleared even when the readings are unusable, so the difference view
            // never keeps stale per-source points.
            foreach (Polyline plot in this.Plots) {
                plot.Points.Clear();
            }

            if (result != null && result.Length == this.NumFppoVals) {
                for (int fppo = this.FirstPlotSlot; fppo <= this.LastPlotSlot; fppo++) {
                    double resultValue = result[fppo];
                    // The peak is the largest deviation in either direction, but the value keeps
                    // its sign. For example −12 beats +8 and is stored as −12.
                    if (Math.Abs(resultValue) > Math.Abs(maxValueDb)) {
                        maxValueDb = resultValue;
                        maxValuesIndex = fppo;
                    }

                    Point point = new Point(
                            this.GetXPlotValue(fppo, this.GraphWidth),
                            this.ConvertDbToYPixels(resultValue));
                    // Both curves get the same points, so each is drawn over the same difference
                    // trace.
                    this.Plots[0].Points.Add(point);
                    this.Plots[1].Points.Add(point);
                }
                // Only curve 0 is closed, and it closes along mid-height, which is the 0 dB line
                // of the difference scale.
                this.Plots[0].Points.Add(new Point(this.GraphWidth + 3, 0.5 * this.GraphHeight));
                this.Plots[0].Points.Add(new Point(-3, 0.5 * this.GraphHeight));
            }
        }

        private void UpdateGraphOverlay() {
            // In meter-bridge per-source mode, the max text lists both sources' peaks with both
            // labels. Otherwise only the winning peak is shown, with a label picked by
            // `maxValuesPlotIndex`.
            if (this.MeterBridgeDisplayMode && !this.PlotSourceDifference) {
                this.UpdateCrossHair(
                        CrossHairConfiguration.Max,
                        this.maxValuesCrossHairV,
                        this.maxValuesCrossHairH,
                        this.GetXPlotValue(this.maxValuesIndex, this.GraphWidth),
                        this.ConvertDbToYPixels(this.maxValue),
                        this.maxValuesTextBox,
                        this.ConvertToFreq(this.maxValuesIndex),
                        this.centreLeftMaxValue,
                        this.rightMaxValue,
                        this.CrosshairsLabel1,
                        this.CrosshairsLabel2);
            }
            else {
                string crossHairLabel;
                switch (this.maxValuesPlotIndex) {
                    case 0:
                        // For a shared peak the labels are joined, for example "L" and "R" give
                        // "L&R". If only one label is set, it is used alone.
                        if (String.IsNullOrEmpty(this.CrosshairsLabel1)) {
                            crossHairLabel = this.CrosshairsLabel2;
                        }
                        else {
                            crossHairLabel = this.CrosshairsLabel1;
                            if (!String.IsNullOrEmpty(this.CrosshairsLabel2)) {
                                crossHairLabel = crossHairLabel + "&" + this.CrosshairsLabel2;
                            }
                        }
                        break;
                    case 1:
                        crossHairLabel = this.CrosshairsLabel1;
                        break;
                    case 2:
                        crossHairLabel = this.CrosshairsLabel2;
                        break;
                    default:
                        crossHairLabel = String.Empty;
                        break;
                }
                this.UpdateCrossHair(
                        CrossHairConfiguration.Max,
                        this.maxValuesCrossHairV,
                        this.maxValuesCrossHairH,
                        this.GetXPlotValue(this.maxValuesIndex, this.GraphWidth),
                        this.ConvertDbToYPixels(this.maxValue),
                        this.maxValuesTextBox,
                        this.ConvertToFreq(this.maxValuesIndex),
                        this.maxValue, null,
                        crossHairLabel, string.Empty);
            }
        }

        /// <summary>
        /// Update the user crosshairs value display.
        /// </summary>
        private void SetUserValuePositionVisible() {
            if (this.PlotSourceDifference) {
                // In difference mode, missing readings show as 0 dB, the centre line. The slot
                // index is used unchecked against the array.
                double userValue = this.values?.GetDbValues(FftAnalyserDisplay.RightLeftDifference)[this.UserSlotIndex] ?? 0;
                this.UpdateCrossHair(
                        CrossHairConfiguration.User,
                        this.userValuesCrossHairV,
                        this.userValuesCrossHairH,
                        this.GetXPlotValue(this.UserSlotIndex, this.GraphWidth),
                        this.ConvertDbToYPixels(userValue),
                        this.userValuesTextBox,
                        this.ConvertToFreq(this.UserSlotIndex),
                        userValue, null,
                        this.CrosshairsLabel1,
                        string.Empty);

                return;
            }

            // setting the user crosshairs value in dynamic crossover mode.
            double? userValueCentreLeft = !this.CentreLeftSourceExists ? (double?)null :
                    this.values?.GetDbValues(FftAnalyserDisplay.CentreLeft)[this.UserSlotIndex] ?? Double.NegativeInfinity;
            double? userValueRight = !this.RightSourceExists ? (double?)null :
                    this.values?.GetDbValues(FftAnalyserDisplay.Right)[this.UserSlotIndex] ?? Double.NegativeInfinity;

            // The main crosshair follows the centre-left value. The right value gets its own
            // horizontal line just below.
            this.UpdateCrossHair(
                    CrossHairConfiguration.User,
                    this.userValuesCrossHairV,
                    this.userValuesCrossHairH,
                    this.GetXPlotValue(this.UserSlotIndex, this.GraphWidth),
                    this.ConvertDbToYPixels(userValueCentreLeft ?? Double.NegativeInfinity),
                    this.userValuesTextBox,
                    this.ConvertToFreq(this.UserSlotIndex),
                    userValueCentreLeft,
                    userValueRight,
                    this.CrosshairsLabel1,
                    this.CrosshairsLabel2);
            this.UpdateUserValuesDynamicCrossoverHorEclipse(this.userValuesDynamicPlotIndexCrossHairH, this.ConvertDbToYPixels(userValueRight ?? Double.NegativeInfinity));
        }

        /// <summary>
        /// Update a crosshair component with the new value.
        /// Also update the string display of the values of the crosshairs.
        /// </summary>
        private void UpdateCrossHair(CrossHairConfiguration crossHairIndex, Line xCrossHair, Line yCrossHair, double xPixelValue, double yPixelValue, TextBlock textBlock = null, string freqString = "", double? db_1stline = null, double? db_2ndline = null, string db1labelText = "", string db2labelText = "") {
            // s_59339 Rounding to 0.5 which gets a good result for 1 pixel long and 2 pixel wide crosshairs, as well as avoids flickering on update
            xPixelValue = RangeLimitHelper.RangeLimit(Math.Floor(xPixelValue) + 0.5, 0.5, this.GraphWidth - 0.5);
            // Floor plus 0.5 puts each line on a pixel centre and stops sub-pixel jitter. Clamping
            // keeps it inside the graph, so X=37.8 gives 37.5 and X=−4 gives 0.5.
            yPixelValue = RangeLimitHelper.RangeLimit(Math.Floor(yPixelValue) + 0.5, 0.5, this.GraphHeight - 0.5);

            xCrossHair.X1 = xCrossHair.X2 = xPixelValue;
            xCrossHair.Y1 = 0;
            xCrossHair.Y2 = this.GraphHeight;
            yCrossHair.X1 = 0;
            yCrossHair.X2 = this.GraphWidth;
            yCrossHair.Y1 = yCrossHair.Y2 = yPixelValue;

            if (textBlock != null) {
                textBlock.Text = freqString;
                if (db_1stline is double df_1stline) {
                    // One decimal, so −12.345 prints "−12.3". Infinities print as symbols, and the
                    // "dB" unit and the labels are left out in meter-bridge mode.
                    textBlock.Text += Environment.NewLine + (Double.IsNegativeInfinity(df_1stline) ? "-∞" : Double.IsPositiveInfinity(df_1stline) ? "∞" : df_1stline.ToString("F1"));
                    if (!this.MeterBridgeDisplayMode) {
                        textBlock.Text += "dB";
                    }
                }

                if (!this.MeterBridgeDisplayMode && !string.IsNullOrEmpty(db1labelText)) {
                    textBlock.Text += " (" + db1labelText + ")";
                }

                if (db_2ndline is double value) {
                    textBlock.Text += Environment.NewLine + (Double.IsNegativeInfinity(value) ? "-∞" : Double.IsPositiveInfinity(value) ? "∞" : value.ToString("F1"));
                    if (!this.MeterBridgeDisplayMode) {
                        textBlock.Text += "dB";
                    }
                }

                if (!this.MeterBridgeDisplayMode && !string.IsNullOrEmpty(db2labelText)) {
                    textBlock.Text += " (" + db2labelText + ")";
                }

                // ActualHeight and ActualWidth still hold the size from the last layout pass, not
                // the size of the text just assigned. The text is put beside the line and below it
                // when there is room, and pinned near the top when there is not.
                bool isAtOrOverTop = yPixelValue > textBlock.ActualHeight + 8;
                // With width 400 and text 60 wide, X=350 fails 350 < 332, so the text sits left of
                // the line at 350 − 60 − 4 = 286.
                bool isAtOrNearRightEdge = xPixelValue < this.GraphWidth - textBlock.ActualWidth - 8;
                textBlock.Margin = new Thickness(
                        isAtOrNearRightEdge ? xPixelValue + 4 : xPixelValue - textBlock.ActualWidth - 4,
                        isAtOrOverTop ? 4 : yPixelValue + 4,
                        0, 0);

                // Copies the final text into the matching string property. Only calls that pass a
                // TextBlock reach this point.
                switch (crossHairIndex) {
                    case CrossHairConfiguration.Max:
                        this.MaxValuesString = textBlock.Text;
                        break;
                    case CrossHairConfiguration.User:
                        this.UserValuesString = textBlock.Text;
                        break;
                }
            }
        }

        /// <summary>
        /// Draws a full-width horizontal line for the right-source user value, using the same
        /// pixel-centre rounding and clamping as UpdateCrossHair.
        /// </summary>
        private void UpdateUserValuesDynamicCrossoverHorEclipse(Line yCrossHair, double yPixelValue) {
            // s_59339 Rounding to 0.5 which gets a good result for 1 pixel long and 2 pixel wide crosshairs, as well as avoids flickering on update
            yPixelValue = RangeLimitHelper.RangeLimit(Math.Floor(yPixelValue) + 0.5, 0.5, this.GraphHeight - 0.5);
            yCrossHair.X1 = 0;
            yCrossHair.X2 = this.GraphWidth;
            yCrossHair.Y1 = yCrossHair.Y2 = yPixelValue;
        }
        #endregion Functions for converting between various representations of sample value, pixel coordinates, etc
        #endregion Private Methods
    }
}
