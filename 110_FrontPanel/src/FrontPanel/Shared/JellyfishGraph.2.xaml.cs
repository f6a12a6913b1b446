/*
 * Draws a closed polar curve whose radius at each angle blends log-scaled levels of nodes placed
 * at their display angles, and shows it with three delayed copies. Assigning a new NodeInfoList
 * runs UpdateNodes, which keeps the finite-angle nodes sorted by angle. A shared 40 ms
 * DispatcherTimer, hooked up only while the control is visible, then calls UpdatePlot on each
 * tick. UpdatePlot writes 90 points plus a closing point into one slot of a ring of
 * PointCollections, and PlotPoints0 to PlotPoints3 are pointed at slots 6 ticks apart, newest
 * first. ResetPlots empties the ring and puts those slots back to their starting spacing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;
using System.Runtime.CompilerServices;
using NodeInfo = PRIRORA.NetworkTypes.JellyfishGraphPrepareEventArgs.NodeInfo;


namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for JellyfishGraph.xaml
    /// </summary>
    public partial class StubEditor : UserControl
    {
        

        /// <summary>
        /// Converts a raw level to curve radius as 1 + log10(raw)/3. Raw 1 reaches radius 1, 0.1
        /// gives about 0.667, and 0.001 or below clamps to 0.
        /// </summary>
        const double LevelScale = 1.0/3.0;
        const int MaxNumNodes = 8;
        /// <summary>
        /// Samples per revolution; with s_thetaInc the curve is sampled every 4 degrees.
        /// </summary>
        const int NumPlotPoints = 90;
        /// <summary>
        /// Number of ticks between one trailing copy and the next; together with NumJellies it
        /// sizes the ring.
        /// </summary>
        const int Latency = 6;
        const int NumJellies = 4;

        const double s_thetaInc = 2.0*System.Math.PI/NumPlotPoints;
        static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Ring slot that UpdatePlot fills next; it advances by one per drawn tick, in step with
        /// m_plotIndex.
        /// </summary>
        int m_freeJellyIndex;
        /// <summary>
        /// m_angles and m_nodesInfo are parallel arrays sorted by ascending angle, with m_angles
        /// holding each node's display angle in radians.
        /// </summary>
        double[] m_angles;
        NodeInfo[] m_nodesInfo;
        /// <summary>
        /// A ring of (4-1)*6+1 = 19 collections holds the newest curve and copies 6, 12 and 18
        /// ticks older.
        /// </summary>
        readonly PointCollection[] m_jellyPointCollections = new PointCollection[(NumJellies - 1)*Latency + 1];
        /// <summary>
        /// Ring slot shown by each PlotPointsN property: entry 0 is the newest curve and each later
        /// entry lags it by Latency ticks.
        /// </summary>
        readonly int[] m_plotIndex = new int[NumJellies];

        public StubEditor()
        {
            InitializeComponent();

            for (int i = 0; i < m_jellyPointCollections.Length; i++)
            {
                m_jellyPointCollections[i] = new PointCollection();
            }

            ResetPlots();

            // The timer is static, so only the first instance creates it and it keeps running from
            // then on. Each instance attaches its own Tick handler only while it is visible.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(40),
                    IsEnabled = true
                };
            }

        }




        public static readonly DependencyProperty NodeInfoListProperty = DependencyProperty.Register("NodeInfoList",
            typeof(List<NodeInfo>), typeof(StubEditor), new PropertyMetadata(OnNodeInfoListChanged));

        /// <summary>
        /// The callback fires when a different list is assigned, so items added to the same list do
        /// not rebuild the nodes. A null list leaves the previous nodes in place.
        /// </summary>
        static void OnNodeInfoListChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var jellyGraph = source as StubEditor;
            if (jellyGraph == null)
                return;

            if (jellyGraph.NodeInfoList == null)
                return;

            jellyGraph.UpdateNodes();
        }

        public List<NodeInfo> NodeInfoList
        {
            get { return (List<NodeInfo>)GetValue(NodeInfoListProperty); }
            set { SetValue(NodeInfoListProperty, value); }
        }


        public static readonly DependencyProperty PlotPoints0Property = DependencyProperty.Register("PlotPoints0",
            typeof(PointCollection), typeof(StubEditor), new PropertyMetadata(default(PointCollection)));

        public PointCollection PlotPoints0
        {
            get { return (PointCollection)GetValue(PlotPoints0Property); }
            set { SetValue(PlotPoints0Property, value); }
        }

        public static readonly DependencyProperty PlotPoints1Property = DependencyProperty.Register("PlotPoints1",
            typeof(PointCollection), typeof(StubEditor), new PropertyMetadata(default(PointCollection)));

        public PointCollection PlotPoints1
        {
            get { return (PointCollection)GetValue(PlotPoints1Property); }
            set { SetValue(PlotPoints1Property, value); }
        }

        public static readonly DependencyProperty PlotPoints2Property = DependencyProperty.Register("PlotPoints2",
            typeof(PointCollection), typeof(StubEditor), new PropertyMetadata(default(PointCollection)));

        public PointCollection PlotPoints2
        {
            get { return (PointCollection)GetValue(PlotPoints2Property); }
            set { SetValue(PlotPoints2Property, value); }
        }

        public static readonly DependencyProperty PlotPoints3Property = DependencyProperty.Register("PlotPoints3",
            typeof(PointCollection), typeof(StubEditor), new PropertyMetadata(default(PointCollection)));

        public PointCollection PlotPoints3
        {
            get { return (PointCollection)GetValue(PlotPoints3Property); }
            set { SetValue(PlotPoints3Property, value); }
        }



        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom",
            typeof(double), typeof(StubEditor), new PropertyMetadata(1.0));

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty JellyButtonStyleProperty = DependencyProperty.Register("JellyButtonStyle",
            typeof(Style), typeof(StubEditor), new PropertyMetadata(default(Style)));

        public Style JellyButtonStyle
        {
            get { return (Style)GetValue(JellyButtonStyleProperty); }
            set { SetValue(JellyButtonStyleProperty, value); }
        }

        private void UpdateNodes()
        {
            // Ascending angle order is what lets UpdatePlot find the pair of nodes around each
            // sample with a single FindIndex.
            m_nodesInfo = NodeInfoList.Where(IsProcessingNode).OrderBy(GetDisplayAngle).ToArray();
            m_angles = m_nodesInfo.Select(ToRadians).ToArray();
            ResetPlots();
        }

        /// <summary>
        /// Keeps nodes whose ComponentType is the enum's default value and whose DisplayAngle is
        /// finite, so the angle arithmetic later never sees NaN or infinity.
        /// </summary>
        static bool IsProcessingNode(NodeInfo nodeInfo)
        {
            return nodeInfo.ComponentType == default(FormatComponentType) &&
                   !double.IsNaN(nodeInfo.DisplayAngle) &&
                   !double.IsInfinity(nodeInfo.DisplayAngle);
        }

        static double GetDisplayAngle(NodeInfo nodeInfo)
        {
            return nodeInfo.DisplayAngle;
        }

        static double ToRadians(NodeInfo nodeInfo)
        {
            // DisplayAngle is in degrees; for example, 90 becomes π/2.
            return Math.PI*nodeInfo.DisplayAngle/180.0;
        }

        /// <summary>
        /// Resetting on both show and hide makes a re-shown control start from empty curves rather
        /// than stale ones. Removing a handler that was never added does nothing.
        /// </summary>
        void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (s_refreshTimer == null)
                return;

            if (IsVisible)
            {
                ResetPlots();
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else
            {
                ResetPlots();
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            if (IsVisible  && !DesignerProperties.GetIsInDesignMode(this))
            {
                UpdatePlot();
            }
        }


        /// <summary>
        /// Clears every slot, so all four published curves stay empty until ticks refill them.
        /// </summary>
        void ResetPlots()
        {
            ////////////////////////////////////////////////
            // Clear internal data
            ////////////////////////////////////////////////
            foreach (PointCollection pointCollection in m_jellyPointCollections)
            {
                pointCollection.Clear();
            }

            // -1 because we are going to add points before rotating
            m_freeJellyIndex = m_jellyPointCollections.Length - 1;
            {
                int i = m_freeJellyIndex;
                // Starting at slot 18 and stepping back by 6 gives [18, 12, 6, 0], so the first
                // drawn tick writes slot 18 while PlotPoints0 already points at it.
                for (int j = 0; j < m_plotIndex.Length; j++)
                {
                    m_plotIndex[j] = i;
                    i -= Latency;
                }
                PublishPlotPoints();
            }
        }

        ////////////////////////////////////////////////
        // PROPERTIES UPDATE METHOD
        ////////////////////////////////////////////////
        void UpdatePlot()
        {
            if (m_nodesInfo == null ||
                m_nodesInfo.Length == 0 ||
                !IsVisible)
            {
                return;
            }

            // The reused slot holds the curve drawn 19 ticks ago, which only PlotPoints3 shows
            // until the publish below moves it on.
            m_jellyPointCollections[m_freeJellyIndex].Clear();

            var nodeLevels = new double[m_nodesInfo.Length];

            for (int nodeIndex = 0; nodeIndex < m_nodesInfo.Length; nodeIndex++)
            {
                // Each level comes from the meter value for the node's MeterEntry. NaN, zero and
                // negative values give radius 0, because log10 of them is infinite or undefined.
                var rawLevel = MeterSlots.AspectLayoutServerLayout.DeployIcon(m_nodesInfo[nodeIndex].MeterEntry);
                if( double.IsNaN(rawLevel) || rawLevel <= 0.00)
                    nodeLevels[nodeIndex] = 0.0;
                else
                {
                    nodeLevels[nodeIndex] = 1.00 + Math.Log10(rawLevel)*LevelScale;
                    if (nodeLevels[nodeIndex] < 0.0)
                        nodeLevels[nodeIndex] = 0.0;
                }
            }



            // Half the grid size maps radius 1 to the grid edge on each axis, so on a non-square
            // grid the curve stretches to fit.
            double xOffset = 0.5*PlotGrid.ActualWidth;
            double yOffset = 0.5*PlotGrid.ActualHeight;

            double x0 = xOffset;
            double y0 = yOffset;



            // Any non-finite angle ends the tick after the slot was cleared, without publishing or
            // advancing the ring.
            foreach (var angle in m_angles)
            {
                var aval = (double) angle;
                if (double.IsInfinity(aval) || double.IsNaN(aval))
                    return;
            }

            double theta = 0;

            for (int nextPos = 0; nextPos < NumPlotPoints; nextPos++)
            {
                double thetaPlot = theta;
                // Finds the first node angle strictly above the sample; -1 means the sample lies
                // past the last node, so the segment wraps to node 0. With nodes at 0 and π/2,
                // sample π/4 gives thetaPos 1 and prevPos 0.
                var thetaPos = Array.FindIndex(m_angles, x => thetaPlot < x);
                if (thetaPos == -1)
                    thetaPos = 0;

                var prevPos = thetaPos == 0 ? m_angles.Length - 1 : thetaPos - 1;
                var theta0 = m_angles[prevPos];
                var theta1 = m_angles[thetaPos];

                // Adds full turns until theta1 is above theta0, so the wrap-around segment
                // spans forward across 2π.
                for (; theta1 <= theta0; theta1 += 2.0*Math.PI)
                {
                }
                // Samples below the first node angle belong to the wrap segment that starts at the
                // last node, so they are lifted by a full turn. With nodes at π/2 and π, sample 0
                // becomes 2π, inside [π, 5π/2].
                if (thetaPlot < theta0)
                    thetaPlot += 2.0*Math.PI;

                // After the loop the span is always positive, so the divisor is never zero. A
                // single node gets a full-turn span and a constant radius.
                var phase = 0.5*Math.PI*(thetaPlot - theta0)/(theta1 - theta0);
                // Phase runs from 0 to π/2 across the segment, and the cos² and sin² weights
                // always sum to 1. At the midpoint each node contributes half, so levels 1 and
                // 0.333 give 0.667.
                double len = nodeLevels[prevPos]*Math.Pow(Math.Cos(phase), 2) +
                             nodeLevels[thetaPos]*Math.Pow(Math.Sin(phase), 2);

                len *= Zoom;
                // The 0.01 floor keeps an all-zero curve from collapsing onto the centre point.
                len = Math.Max(len, 0.01);
                // Angle 0 points straight up and a growing angle turns toward the left. The y sign
                // flips in the mapping below because screen y grows downward.
                double x = -len*Math.Sin(thetaPlot);
                double y = len*Math.Cos(thetaPlot);

                x = x0 + x*xOffset;
                y = y0 - y*yOffset;


                m_jellyPointCollections[m_freeJellyIndex].Add(new Point(x, y));

                theta += s_thetaInc;
            }

            // Repeating the first point closes the outline, giving 91 points.
            if (m_jellyPointCollections[m_freeJellyIndex].Count >= 1)
                m_jellyPointCollections[m_freeJellyIndex].Add(m_jellyPointCollections[m_freeJellyIndex][0]);

            PublishPlotPoints();

            // Advancing every index after publishing keeps PlotPoints0 on the slot just drawn and
            // each trailing copy Latency ticks behind it.
            for (int i = 0; i < NumJellies; i++)
            {
                if (++m_plotIndex[i] >= m_jellyPointCollections.Length)
                    m_plotIndex[i] = 0;
            }

            if (++m_freeJellyIndex >= m_jellyPointCollections.Length)
                m_freeJellyIndex = 0;
        }

        void PublishPlotPoints()
        {
            PlotPoints0 = m_jellyPointCollections[m_plotIndex[0]];
            PlotPoints1 = m_jellyPointCollections[m_plotIndex[1]];
            PlotPoints2 = m_jellyPointCollections[m_plotIndex[2]];
            PlotPoints3 = m_jellyPointCollections[m_plotIndex[3]];
        }

    }



}
