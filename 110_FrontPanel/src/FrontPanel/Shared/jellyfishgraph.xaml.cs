/*
 * Draws up to four layered radial curves from the levels of a set of angled nodes, redrawn on a
 * shared 40 ms timer while the control is visible. Setting NodeInfoList keeps only overview nodes
 * with finite angles, sorts them by angle and converts the angles to radians. Each tick turns the
 * meter levels into log-scaled radii and blends neighbouring nodes across 90 angular steps. The
 * result is a closed polygon written into a ring of 19 point collections. PlotPoints0 to
 * PlotPoints3 expose that ring at delays of 0, 6, 12 and 18 ticks, so the newest curve is trailed
 * by three older copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;

namespace FrontPanel.Shared
{
	public partial class TemplateScopeRegistryTree
	{
		public static readonly DependencyProperty NodeInfoListProperty =
			DependencyProperty.Register("NodeInfoList", typeof(List<JellyfishGraphPrepareEventArgs.NodeInfo>), typeof(TemplateScopeRegistryTree), new PropertyMetadata(OnNodeInfoListChanged));

		public static readonly DependencyProperty PlotPoints0Property =
			DependencyProperty.Register("PlotPoints0", typeof(PointCollection), typeof(TemplateScopeRegistryTree), new PropertyMetadata(null));

		public static readonly DependencyProperty PlotPoints1Property =
			DependencyProperty.Register("PlotPoints1", typeof(PointCollection), typeof(TemplateScopeRegistryTree), new PropertyMetadata(null));

        public static readonly DependencyProperty PlotPoints2Property =
			DependencyProperty.Register("PlotPoints2", typeof(PointCollection), typeof(TemplateScopeRegistryTree), new PropertyMetadata(null));

        public static readonly DependencyProperty PlotPoints3Property =
			DependencyProperty.Register("PlotPoints3", typeof(PointCollection), typeof(TemplateScopeRegistryTree), new PropertyMetadata(null));

		public static readonly DependencyProperty ZoomProperty =
			DependencyProperty.Register("Zoom", typeof(double), typeof(TemplateScopeRegistryTree), new PropertyMetadata(1.0));

		public static readonly DependencyProperty JellyButtonStyleProperty =
			DependencyProperty.Register("JellyButtonStyle", typeof(Style), typeof(TemplateScopeRegistryTree), new PropertyMetadata(null));

		/// <summary>
		/// Each decade of meter level moves the radius by a third: a level of 1 gives radius 1, 0.1
		/// gives 2/3, and 0.001 or less gives 0.
		/// </summary>
		private const double LevelScale = 1.0 / 3.0;
		private const int MaxNumNodes = 8;
		/// <summary>
		/// Each of the 90 steps covers 4 degrees of the full circle, and the polygon gets one extra
		/// point to close it.
		/// </summary>
		private const int NumPlotPoints = 90;
		/// <summary>
		/// Ticks of delay between one displayed curve and the next older one.
		/// </summary>
		private const int Latency = 6;
		private const int NumJellies = 4;

		private const double s_thetaInc = Math.PI * 2 / NumPlotPoints;

		/// <summary>
		/// 19 slots hold the newest curve plus three more, each Latency ticks older, so the
		/// generator never overwrites a slot that is still displayed.
		/// </summary>
		private readonly PointCollection[] m_plotPoints = new PointCollection[Latency * (NumJellies - 1) + 1];
		/// <summary>
		/// Static and shared by all instances, and each visible instance attaches its own Tick
		/// handler.
		/// </summary>
		private static DispatcherTimer s_refreshTimer;
		/// <summary>
		/// Slot index shown by each of PlotPoints0..3, kept Latency apart, with entry 0 always
		/// equal to m_generateVersion.
		/// </summary>
		private readonly int[] m_renderVersion = new int[NumJellies];
		private int m_generateVersion;
		private double[] m_nodeAngles;
        private JellyfishGraphPrepareEventArgs.NodeInfo[] m_plotContainer;

		public TemplateScopeRegistryTree() 
		{
			this.InitializeComponent();
			for (int i = 0; i < m_plotPoints.Length; i++)
			{
				m_plotPoints[i] = new PointCollection();
			}

			ResetPlots();

			// Only the first instance creates the timer, and nothing here stops it; instances only
			// attach or detach handlers.
			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds(40),
					IsEnabled = true
				};
			}
		}

		public List<JellyfishGraphPrepareEventArgs.NodeInfo> NodeInfoList
		{
			get { return (List<JellyfishGraphPrepareEventArgs.NodeInfo>)GetValue(NodeInfoListProperty); }
			set { SetValue(NodeInfoListProperty, value); }
		}

		private static void OnNodeInfoListChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			TemplateScopeRegistryTree jfg = source as TemplateScopeRegistryTree;
			if (jfg == null)
			{
				return;
			}
			// A null list leaves the previous nodes and angles in place.
			if (jfg.NodeInfoList == null)
			{
				return;
			}
			jfg.UpdateNodeAngles();
		}

#region MagnitudeProperties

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

		public Style JellyButtonStyle
		{
			get { return (Style)GetValue(JellyButtonStyleProperty); }
			set { SetValue(JellyButtonStyleProperty, value); }
		}

#endregion

		private void UpdateNodeAngles()
		{
			// Sorting by angle lets GeneratePlot find the two neighbouring nodes of each step with
			// a single forward search.
			m_plotContainer = NodeInfoList.Where(nodeInfo => nodeInfo.ComponentType == FormatComponentType.OverView && !double.IsNaN(nodeInfo.DisplayAngle) && !double.IsInfinity(nodeInfo.DisplayAngle)).OrderBy(nodeInfo => nodeInfo.DisplayAngle).ToArray();

			// Converts degrees to radians with the same indexes as m_plotContainer, so magnitudes
			// and angles line up by index.
			m_nodeAngles = m_plotContainer.Select(nodeInfo => (Math.PI * nodeInfo.DisplayAngle / 180.0)).ToArray();
			
			ResetPlots();
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (s_refreshTimer == null)
			{
				return;
			}
			// Both branches clear the curves, so a control that is shown again starts empty
			// instead of showing stale trails.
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

		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
			{
				GeneratePlot();
			}
		}

		private void ResetPlots()
		{
			foreach (PointCollection collection in m_plotPoints)
			{
				collection.Clear();
			}
			// Restarts the ring: the next curve is written to slot 18, and the four displayed
			// slots are 18, 12, 6 and 0, all now empty.
			m_generateVersion = m_plotPoints.Length - 1;
			int version = m_generateVersion;
			for (int i = 0; i < m_renderVersion.Length; i++)
			{
				m_renderVersion[i] = version;
				version -= Latency;
			}

			UpdatePlotPoints();
		}

		private void GeneratePlot()
		{
			if (m_plotContainer == null || m_plotContainer.Length == 0 || !IsVisible)
			{
				return;
			}
			// Overwrites the oldest slot, the one PlotPoints3 showed after the previous tick.
			m_plotPoints[m_generateVersion].Clear();

			double[] magnitudes = new double[m_plotContainer.Length];
			for (int i = 0; i < m_plotContainer.Length; i++)
			{
				// Zero, negative and NaN levels all become radius 0.
				double magnitude = MeterSlots.EditorSerializerRegistryTree.JoinAspect(m_plotContainer[i].MeterEntry);
				if (double.IsNaN(magnitude) || (magnitude <= 0))
				{
					magnitudes[i] = 0;
				}
				else
				{
					// Example: a level of 10 gives 1 + 1/3, about 1.33, which lies beyond the
					// half-size edge even before Zoom.
					magnitudes[i] = 1 + Math.Log10(magnitude) * LevelScale;
					if (magnitudes[i] < 0)
					{
						magnitudes[i] = 0;
					}
				}
			}

			// Radius 1 reaches the edge of the grid, and x and y use separate half-sizes, so equal
			// levels form an ellipse on a non-square grid.
			double width = 0.5 * PlotGrid.ActualWidth;
			double height = 0.5 * PlotGrid.ActualHeight;

			double centerX = width;
			double centerY = height;

			foreach (double angle in m_nodeAngles)
			{
				double d = (angle);
				if (double.IsInfinity(d) || double.IsNaN(d)) return;
			}

			double theta = 0;
			for (int i = 0; i < NumPlotPoints; i++)
			{
				// Finds the first node angle past theta; once theta is beyond the last node, the
				// search wraps to node 0 and rightIndex, the previous node, wraps to the last.
				int leftIndex = Array.FindIndex(m_nodeAngles, c=> theta < c);
				if (leftIndex == -1) leftIndex = 0;
				int rightIndex = (leftIndex == 0) ? m_nodeAngles.Length - 1 : leftIndex - 1;

				double rightAngle = m_nodeAngles[rightIndex];
				double leftAngle = m_nodeAngles[leftIndex];

				// Across the 0/2PI seam the right angle is unwrapped below theta and the left angle
				// above it, so the span stays positive. With a single node the span is a full turn.
				while (rightAngle > theta)
				{
					rightAngle -= (Math.PI * 2);
				}
				while (leftAngle <= rightAngle)
				{
					leftAngle += (Math.PI * 2);
				}

				// Maps the position between the two nodes to 0..PI/2. Example: nodes at 0 and 90
				// degrees with theta at 45 degrees give PI/4, so cos^2 and sin^2 are both 0.5 and
				// the radius is the mean of the two levels.
				double portion = (Math.PI / 2) * (theta - rightAngle) / (leftAngle - rightAngle);

				// The weights sum to 1: at the earlier node's angle the radius equals that node's
				// level, and it fades into the next node's level.
				double leftWeight = magnitudes[rightIndex] * Math.Pow(Math.Cos(portion), 2);
				double rightWeight = magnitudes[leftIndex] * Math.Pow(Math.Sin(portion), 2);

				double magnitude = leftWeight + rightWeight;
				magnitude *= Zoom;
				// A floor keeps the curve from collapsing to the centre point when every level is
				// zero.
				if (magnitude < 0.01)
				{
					magnitude = 0.01;
				}

				// Theta 0 points straight up and increasing theta turns counterclockwise on
				// screen, because screen Y grows downward and is subtracted below.
				double renderX = -magnitude * Math.Sin(theta);
				double renderY = magnitude * Math.Cos(theta);

				renderX = (centerX + (renderX * width));
				renderY = (centerY - (renderY * height));

				m_plotPoints[m_generateVersion].Add(new Point(renderX, renderY));

				theta = theta + s_thetaInc;   
			}
                    
			// Closes the outline by repeating the first point, giving 91 points.
			if (m_plotPoints[m_generateVersion].Count >= 1)
			{
				m_plotPoints[m_generateVersion].Add(m_plotPoints[m_generateVersion][0]);
			}
                    
			// Published before the indexes advance, so PlotPoints0 shows the curve just written.
			UpdatePlotPoints();

			// Advancing all indexes together keeps the fixed 6-slot spacing between the displayed
			// curves.
			for (int i = 0; i < NumJellies; i++)
			{
				if (++m_renderVersion[i] >= m_plotPoints.Length)
				{
					m_renderVersion[i] = 0;
				}
			}
                
			if (++m_generateVersion >= m_plotPoints.Length)
			{
				m_generateVersion = 0;
			}
		}

		private void UpdatePlotPoints()
		{
			PlotPoints0 = m_plotPoints[m_renderVersion[0]];
			PlotPoints1 = m_plotPoints[m_renderVersion[1]];
			PlotPoints2 = m_plotPoints[m_renderVersion[2]];
			PlotPoints3 = m_plotPoints[m_renderVersion[3]];
		}
	}
}
