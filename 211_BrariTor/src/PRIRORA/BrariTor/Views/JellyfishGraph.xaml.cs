/*
 * Draws a radial plot of per-node signal levels as a closed outline with a rotated leg for each
 * node, and shows the outline three more times with growing delay as trailing echoes. A new bound
 * NodeInfoList filters and sorts the nodes by angle, fills the leg labels, and rotates or hides
 * the leg elements. A shared 40 ms timer then drives UpdatePlot, which writes each new outline
 * into a ring of reused point buffers and publishes four of them through PlotPoints0 to
 * PlotPoints3. ResetPlots clears the ring whenever the nodes or the visibility change, and
 * JellyfishClipConverter builds an ellipse inscribed in a given width and height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Threading;
using PRIRORA.GUIUtils;
using PRIRORA.ViewModelInterface;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils;
using System.Globalization;
using PRIRORA.GUIFramework.Assigner;
using RalneRenControls;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls.Utils;

namespace PRIRORA.BrariTor.Views
{
    public partial class JellyfishGraph : AssignerControlView
    {
        #region Data

        /// <summary>
        /// Scales the log of the signal level: each factor of ten changes the radius by a third, so
        /// a level of 1 gives radius 1 and 0.001 gives 0.
        /// </summary>
        private const double LevelScale = 1 / 3.0;
        /// <summary>
        /// Number of legs; leg elements, labels and LegNum values are indexed 0 to 7.
        /// </summary>
        private const int MaxNumNodes = 8;
        /// <summary>
        /// Outline vertices per frame, giving a 4 degree step (s_thetaInc).
        /// </summary>
        private const int NumPlotPoints = 90;
        /// <summary>
        /// Timer ticks between successive echoes; at 40 ms per tick each echo trails the previous
        /// one by 240 ms.
        /// </summary>
        private const int Latency = 6;
        /// <summary>
        /// Outlines shown, the newest plus three echoes; PublishPlotPoints reads exactly four read
        /// indices, so this must stay 4.
        /// </summary>
        private const int NumJellies = 4;

        private const double s_thetaInc = 2 * Math.PI / NumPlotPoints;
        /// <summary>
        /// Shared by every instance: created by the first constructor and never disabled here; each
        /// visible control adds its own Tick handler.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer s_refreshTimer = null;

        /// <summary>
        /// Ring of 6 × 3 + 1 = 19 reused collections, just enough to hold the newest frame and one
        /// 18 ticks older at the same time.
        /// </summary>
        private readonly PointCollection[] plotBuffers = new PointCollection[Latency * (NumJellies - 1) + 1];
        private int writeIndex;
        /// <summary>
        /// Slots published as PlotPoints0..3; they sit 0, 6, 12 and 18 slots behind writeIndex and
        /// advance with it.
        /// </summary>
        private readonly int[] readIndices = new int[NumJellies];
        /// <summary>
        /// Radian angles of sortedNodes in the same ascending order, which the neighbour search in
        /// UpdatePlot relies on.
        /// </summary>
        private double[] nodeAngles;
        /// <summary>
        /// PHS nodes with a finite angle, sorted by DisplayAngle; null until the first NodeInfoList
        /// change.
        /// </summary>
        private JellyfishGraphPrepareEventArgs.NodeInfo[] sortedNodes;

        private readonly Path[] legPaths;
        private readonly Grid[] legGrids;
        private readonly RoundButton[] legButtons;

        #endregion // Data

        #region Constructors

        public JellyfishGraph()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this view model
            // from the start.
            DataContext = new JellyfishGraphViewModel();
            InitializeComponent();

            // The zoom view model needs the assigner scope, which is read once the control is
            // loaded; skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += (sender, args) =>
                {
                    ((JellyfishGraphViewModel)this.DataContext).LoadZoomViewModel(Scope.GetAssignerScope(this));
                };
            }

            // Array position is the leg number, so the element order in these three arrays must
            // match LegNum.
            legPaths = new Path[]{urlList, colorInstance, currentOptions, activeSession, nameDisposed, keywordsInitialized, nextQuery, captionCache};
            legGrids = new Grid[]{firstSession, nextWrapper, fontDisposed, parentQuery, outputCount, generatorDisposed, filterInitialized, lockHeader};
            legButtons = new RoundButton[]{windowLength, handlerDisposed, valuesHeader, dataCache, dataHandle, colorCount, currentColor, addressCollection};

            for (int i = 0; i < this.plotBuffers.Length; ++i)
            {
                this.plotBuffers[i] = new PointCollection();
            }

            // Sets the ring indices and publishes empty outlines so the PlotPoints properties are
            // never null.
            this.ResetPlots();

            // Only the first instance creates the timer; it keeps ticking and does no work for a
            // control until OnVisibilityChanged subscribes it.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(40);
                s_refreshTimer.IsEnabled = true;
            }

            // NodeInfoList follows the view model; each new list runs OnNodeInfoListChanged.
            this.SetBinding(JellyfishGraph.NodeInfoListProperty, "NodeInfoList", BindingMode.OneWay);
            this.SetBinding(JellyfishGraph.ZoomProperty, "ZoomVm.Value.InputValue", BindingMode.OneWay);
        }


        /// <summary>
        /// Registers the dependency properties; a static constructor runs before any instance is
        /// built, so the instance bindings find them.
        /// </summary>
        static JellyfishGraph()
        {
            NodeInfoListProperty = DependencyProperty.Register("NodeInfoList", typeof(List<JellyfishGraphPrepareEventArgs.NodeInfo>), typeof(JellyfishGraph),
                new PropertyMetadata(OnNodeInfoListChanged));

            PlotPoints0Property = DependencyProperty.Register("PlotPoints0", typeof(PointCollection), typeof(JellyfishGraph), new PropertyMetadata(null));
            PlotPoints1Property = DependencyProperty.Register("PlotPoints1", typeof(PointCollection), typeof(JellyfishGraph), new PropertyMetadata(null));
            PlotPoints2Property = DependencyProperty.Register("PlotPoints2", typeof(PointCollection), typeof(JellyfishGraph), new PropertyMetadata(null));
            PlotPoints3Property = DependencyProperty.Register("PlotPoints3", typeof(PointCollection), typeof(JellyfishGraph), new PropertyMetadata(null));

            ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(JellyfishGraph), new PropertyMetadata(1.0));

            // Default of eight empty strings, one array shared by all instances until
            // UpdateLegLabels assigns a fresh one.
            LegLabelsProperty = DependencyProperty.Register("LegLabels", typeof(string[]), typeof(JellyfishGraph),
                new PropertyMetadata(Enumerable.Range(0, MaxNumNodes).Select(EmptyLabel).ToArray()));
        }

        #endregion // Constructors

        #region Properties


        public List<JellyfishGraphPrepareEventArgs.NodeInfo> NodeInfoList
        {
            get { return (List<JellyfishGraphPrepareEventArgs.NodeInfo>)GetValue(NodeInfoListProperty); }
            set { SetValue(NodeInfoListProperty, value); }
        }

        /// <summary>
        /// Order matters: UpdateNodes builds sortedNodes, which UpdateLegTransforms reads. The list
        /// must be non-null, since UpdateNodes and UpdateLegLabels enumerate it.
        /// </summary>
        private static void OnNodeInfoListChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var item = source as JellyfishGraph;
            if (item == null) return;
            item.UpdateNodes();
            item.UpdateLegLabels();
            item.UpdateLegTransforms();
        }


        public PointCollection PlotPoints0
        {
            get { return (PointCollection)GetValue(PlotPoints0Property); }
            set { SetValue(PlotPoints0Property, value); }
        }

        public PointCollection PlotPoints1
        {
            get { return (PointCollection)GetValue(PlotPoints1Property); }
            set { SetValue(PlotPoints1Property, value); }
        }

        public PointCollection PlotPoints2
        {
            get { return (PointCollection)GetValue(PlotPoints2Property); }
            set { SetValue(PlotPoints2Property, value); }
        }

        public PointCollection PlotPoints3
        {
            get { return (PointCollection)GetValue(PlotPoints3Property); }
            set { SetValue(PlotPoints3Property, value); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public string[] LegLabels
        {
            get { return (string[])GetValue(LegLabelsProperty); }
            set { SetValue(LegLabelsProperty, value); }
        }

        #endregion // Properties

        #region Support Routines

        /// <summary>
        /// Selector for the LegLabels default; the index is ignored.
        /// </summary>
        private static string EmptyLabel(int index)
        {
            return string.Empty;
        }

        private void UpdateNodes()
        {
            // Only PHS nodes with a finite angle take part in the plot and the leg transforms;
            // labels still come from every node.
            var validNodes = NodeInfoList.Where(n => n.ComponentType == FormatComponentType.PHS &&
                                                !double.IsNaN(n.DisplayAngle) &&
                                                !double.IsInfinity(n.DisplayAngle));

            this.sortedNodes = validNodes.OrderBy(n => n.DisplayAngle).ToArray();
            // Degrees to radians, e.g. 90 becomes π/2.
            this.nodeAngles = this.sortedNodes.Select(n => Math.PI * n.DisplayAngle / 180.0).ToArray();

            // Old frames were drawn for the previous node set, so the ring is emptied.
            this.ResetPlots();
        }

        private void UpdateLegLabels()
        {
            string[] tempLegLabels = new string[MaxNumNodes];
            foreach (var tempNode in this.NodeInfoList)
            {
                // LegNum must lie in 0..7 or this throws; when two nodes share a LegNum, the later
                // one's label wins.
                tempLegLabels[tempNode.LegNum] = tempNode.Label;
            }
            for (int i = 0; i < MaxNumNodes; ++i)
            {
                if (tempLegLabels[i] == null)
                {
                    tempLegLabels[i] = string.Empty;
                }
            }
            this.LegLabels = tempLegLabels;
        }

        private void UpdateLegTransforms()
        {
            RotateTransform[] tempTransforms = new RotateTransform[MaxNumNodes];
            // Only filtered nodes get a rotation, so a leg whose node isn't PHS or has a
            // non-finite angle is hidden below.
            foreach (var tempNode in this.sortedNodes)
            {
                // WPF rotations are clockwise in degrees, so negating turns the leg
                // counterclockwise, the same direction UpdatePlot sweeps its angle.
                tempTransforms[tempNode.LegNum] = new RotateTransform(-tempNode.DisplayAngle);
            }

            for (int i = 0; i < MaxNumNodes; ++i)
            {
                if (tempTransforms[i] == null)
                {
                    this.legPaths[i].Visibility = Visibility.Collapsed;
                    this.legGrids[i].Visibility = Visibility.Collapsed;
                    this.legButtons[i].Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.legPaths[i].RenderTransform = tempTransforms[i];
                    this.legPaths[i].Visibility = Visibility.Visible;
                    this.legGrids[i].RenderTransform = tempTransforms[i];
                    this.legGrids[i].Visibility = Visibility.Visible;

                    // The button gets the opposite rotation, e.g. a leg at 45 gets
                    // RotateTransform(-45) and its button a +45 turn.
                    var tempInverse = tempTransforms[i].Inverse as Transform;
                    if (tempInverse != null)
                    {
                        this.legButtons[i].RenderTransform = tempInverse;
                    }
                    this.legButtons[i].Visibility = Visibility.Visible;
                }
            }
        }

        #endregion // Support Routines

        #region Event Handling

        /// <summary>
        /// Subscribes to the shared timer while visible and unsubscribes when hidden, so hidden
        /// controls do no plotting; both branches clear old frames so a reappearing control shows
        /// no stale echoes.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (s_refreshTimer == null) return;

            if (this.IsVisible)
            {
                this.ResetPlots();
                s_refreshTimer.Tick += this.s_refreshTimer_Tick;
            }
            else
            {
                this.ResetPlots();
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with DisableNode in the finally block, so that call runs even when
                // UpdatePlot throws.
                ControlProviderPaneSite.CloseConfig("JellyfishGraph.RefreshTimerTick");
                if (this.IsVisible && !DesignerProperties.GetIsInDesignMode(this))
                {
                    this.UpdatePlot();
                }
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        #endregion // Event Handling

        #region Plotting

        /// <summary>
        /// Afterwards writeIndex is 18 and readIndices are 18, 12, 6 and 0, so the first UpdatePlot
        /// writes slot 18 and shows it as PlotPoints0, while each echo stays empty until six more
        /// frames have passed.
        /// </summary>
        private void ResetPlots()
        {
            foreach (PointCollection tempCollection in this.plotBuffers)
            {
                tempCollection.Clear();
            }

            this.writeIndex = this.plotBuffers.Length - 1;
            int tempIndex = this.writeIndex;
            for (int i = 0; i < this.readIndices.Length; ++i)
            {
                this.readIndices[i] = tempIndex;
                tempIndex -= Latency;
            }

            this.PublishPlotPoints();
        }

        private void UpdatePlot()
        {
            // Returning here leaves the ring indices unchanged, so no frames advance while there
            // is nothing to draw.
            if (this.sortedNodes == null || this.sortedNodes.Length == 0 || !this.IsVisible)
            {
                return;
            }

            // This slot held the oldest frame, published as PlotPoints3 on the previous tick; it
            // is refilled and republished below.
            this.plotBuffers[this.writeIndex].Clear();

            var tempRadii = new double[this.sortedNodes.Length];
            for (int i = 0; i < this.sortedNodes.Length; ++i)
            {
                MeterEntry tempEntry = this.sortedNodes[i].MeterEntry;
                double tempSignalLevel = MeterSlots.AddinLayout.AttachAssistant(tempEntry.MeterNum, sortedNodes[i].MeterEntry.MeterType);
                // Missing or non-positive levels give radius 0, so Log10 is only taken of positive
                // values.
                if (double.IsNaN(tempSignalLevel) || tempSignalLevel <= 0)
                {
                    tempRadii[i] = 0;
                }
                else
                {
                    // E.g. 0.1 gives 1 − 1/3 ≈ 0.667 and 10 gives 1.333; anything below 0.001 goes
                    // negative and is clamped to 0.
                    tempRadii[i] = 1 + Math.Log10(tempSignalLevel) * LevelScale;
                    if (tempRadii[i] < 0)
                    {
                        tempRadii[i] = 0;
                    }
                }
            }

            // Radius 1 reaches half the width and height of addressAvailable around its center, so
            // a unit outline is the ellipse inscribed in that element.
            double tempWidth = 0.5 * this.addressAvailable.ActualWidth;
            double tempHeight = 0.5 * this.addressAvailable.ActualHeight;

            double tempOffsetX = tempWidth;
            double tempOffsetY = tempHeight;

            foreach (double tempVal in this.nodeAngles)
            {
                double tempCurrent = tempVal;
                // Aborts the frame, leaving this slot empty and the indices unadvanced.
                if (double.IsInfinity(tempCurrent) || double.IsNaN(tempCurrent)) return;
            }

            double tempAngle = 0;
            for (int i = 0; i < NumPlotPoints; ++i)
            {
                // Neighbours of tempAngle: the first node with a larger angle, wrapping to node 0
                // when none is larger, and the node before it, wrapping to the last.
                int tempNextIndex = Array.FindIndex(this.nodeAngles, v => tempAngle < v);
                if (tempNextIndex == -1) tempNextIndex = 0;
                int tempCurrentIndex = (tempNextIndex == 0) ? this.nodeAngles.Length - 1 : tempNextIndex - 1;

                // tempStepSize holds the previous node's angle moved down by full turns to at most
                // tempAngle; tempPhi, the next node's angle, is then moved above it, so the span
                // is always positive, even across 0, and with one node it is a full turn.
                double tempStepSize = this.nodeAngles[tempCurrentIndex];
                while (tempStepSize > tempAngle) tempStepSize -= 2 * Math.PI;
                double tempPhi = this.nodeAngles[tempNextIndex];
                while (tempPhi <= tempStepSize) tempPhi += 2 * Math.PI;

                // theta runs from 0 at the previous node to π/2 at the next, and cos² and sin²
                // blend their radii. E.g. nodes at 0 and π with tempAngle π/2 give theta π/4 and
                // the average of both radii; a single node gives a circle, since cos² + sin² = 1.
                double tempTheta = (Math.PI / 2) * (tempAngle - tempStepSize) / (tempPhi - tempStepSize);
                double tempDistance = tempRadii[tempCurrentIndex] * Math.Pow(Math.Cos(tempTheta), 2) +
                                      tempRadii[tempNextIndex] * Math.Pow(Math.Sin(tempTheta), 2);
                tempDistance *= this.Zoom;
                // The 0.01 floor keeps the outline from collapsing into the center when every
                // level is silent.
                tempDistance = Math.Max(tempDistance, 0.01);

                // Angle 0 points up and increasing angle turns counterclockwise; screen y grows
                // downward, hence the subtraction below.
                var tempDestX = -tempDistance * Math.Sin(tempAngle);
                var tempDestY = tempDistance * Math.Cos(tempAngle);
                tempDestX = tempOffsetX + tempDestX * tempWidth;
                tempDestY = tempOffsetY - tempDestY * tempHeight;

                this.plotBuffers[this.writeIndex].Add(new Point(tempDestX, tempDestY));

                tempAngle += JellyfishGraph.s_thetaInc;
            }

            if (this.plotBuffers[this.writeIndex].Count >= 1)
            {
                // Repeats the first point so the outline closes.
                this.plotBuffers[this.writeIndex].Add(this.plotBuffers[this.writeIndex][0]);
            }

            // Publishes before advancing, so PlotPoints0 is the frame just written and
            // PlotPoints1..3 are those 6, 12 and 18 ticks older.
            this.PublishPlotPoints();

            for (int i = 0; i < NumJellies; ++i)
            {
                // All indices advance together, keeping their 6-slot spacing.
                if (++this.readIndices[i] >= this.plotBuffers.Length) this.readIndices[i] = 0;
            }
            if (++this.writeIndex >= this.plotBuffers.Length) this.writeIndex = 0;
        }

        /// <summary>
        /// All four are reassigned each time, because the collection each one shows moves around
        /// the ring.
        /// </summary>
        private void PublishPlotPoints()
        {
            this.PlotPoints0 = this.plotBuffers[this.readIndices[0]];
            this.PlotPoints1 = this.plotBuffers[this.readIndices[1]];
            this.PlotPoints2 = this.plotBuffers[this.readIndices[2]];
            this.PlotPoints3 = this.plotBuffers[this.readIndices[3]];
        }
        #endregion // Plotting

        #region Dependency Properties

        public static readonly DependencyProperty NodeInfoListProperty;
        public static readonly DependencyProperty PlotPoints0Property;
        public static readonly DependencyProperty PlotPoints1Property;
        public static readonly DependencyProperty PlotPoints2Property;
        public static readonly DependencyProperty PlotPoints3Property;
        public static readonly DependencyProperty ZoomProperty;
        public static readonly DependencyProperty LegLabelsProperty;

        #endregion // Dependency Properties

    }

    /// <summary>
    /// Builds an ellipse inscribed in a width × height box, e.g. 200 and 100 give center (100, 50)
    /// with radii 100 and 50.
    /// </summary>
    public class JellyfishClipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }

            // Any other input yields an empty geometry instead of throwing.
            if (values.Length == 2 && values[0] is double && values[1] is double)
            {
                double width = (double)values[0] * 0.5, height = (double)values[1] * 0.5;
                return new EllipseGeometry(new Point(width, height), width, height);
            }

            return new EllipseGeometry();
        }

        /// <summary>
        /// The conversion is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
