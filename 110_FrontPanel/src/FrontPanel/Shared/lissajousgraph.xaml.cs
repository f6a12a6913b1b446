/*
 * Plots pairs of meter readings as a trailing cloud of 1280 points, rotated by 45 degrees and
 * scaled into the control. On each 40 ms tick of a timer shared by all instances, it reads
 * NumPointsPerMeterPacket x/y pairs from consecutive meter numbers and writes them into a ring
 * buffer. The index of the oldest point is handed to the plot element with each redraw.
 * GraphConfig supplies the first meter and the pair count. Changing it, or changing visibility,
 * sets every point back to the transformed origin. A visible instance subscribes to the timer and
 * a hidden one unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
	public partial class CommandManagerRegistryTree
	{
		public static readonly DependencyProperty GraphConfigProperty =
			DependencyProperty.Register("GraphConfig", typeof (LissajousGraphViewModel.LissajousGraphConfigStruct), typeof (CommandManagerRegistryTree), new PropertyMetadata(OnGraphConfigChanged));

		private static DispatcherTimer s_refreshTimer;
		/// <summary>
		/// Fixed size of the point ring: after construction, points are only replaced in place,
		/// never added.
		/// </summary>
		private const int s_numPlotPoints = 1280;

		/// <summary>
		/// Next slot to overwrite, which is also the oldest point once the ring has wrapped.
		/// </summary>
		private int m_plotPointFillIndex;
		private const double s_rotation = Math.PI / 4;

		public CommandManagerRegistryTree()
		{
            InitializeComponent();

			double x = 0;
			double y = 0;
			// Maps the origin to control coordinates; before layout the actual size is zero, so
			// these points sit at the top-left corner until a reset runs.
			TransformPoint(ref x, ref y);

			m_plotPoints.PlotPoints.Clear();
			for (int i = 0; i < s_numPlotPoints; i++)
			{
				m_plotPoints.PlotPoints.Add(new Point(x, y));
			}

			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds(40),
					IsEnabled = true
				};
			}
		}

		public LissajousGraphViewModel.LissajousGraphConfigStruct GraphConfig
		{
			get { return (LissajousGraphViewModel.LissajousGraphConfigStruct) GetValue(GraphConfigProperty); }
			set { SetValue(GraphConfigProperty, value); }
		}

		public int FirstMeterNum
		{
			get
			{
				// Each of these getters reads the config struct again, so it reflects the current
				// GraphConfig.
				MeterEntry firstMeter = ((LissajousGraphViewModel.LissajousGraphConfigStruct) GetValue(GraphConfigProperty)).m_firstMeter;
				return firstMeter.MeterNum;
			}
		}

		public int MeterType
		{
			get
			{
				MeterEntry firstMeter = ((LissajousGraphViewModel.LissajousGraphConfigStruct) GetValue(GraphConfigProperty)).m_firstMeter;
				return firstMeter.MeterType;
			}
		}

		public int NumPointsPerMeterPacket
		{
			get { return ((LissajousGraphViewModel.LissajousGraphConfigStruct) GetValue(GraphConfigProperty)).m_numPointsPerMeterPacket; }
		}

		private static void OnGraphConfigChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			CommandManagerRegistryTree graph = source as CommandManagerRegistryTree;
			if (graph == null)
			{
				return;
			}
			// The reset does not move m_plotPointFillIndex, so new points continue from the
			// current slot.
			graph.ResetPlotPoints();
		}

		public static readonly DependencyProperty ZoomProperty =
			DependencyProperty.Register("Zoom", typeof (double), typeof (CommandManagerRegistryTree), new PropertyMetadata(1.0));


		public double Zoom
		{
			get { return (double) GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		public static readonly DependencyProperty YLabelTextProperty =
			DependencyProperty.Register("YLabelText", typeof (string), typeof (CommandManagerRegistryTree), new PropertyMetadata(null));

		public string YLabelText
		{
			get { return (string) GetValue(YLabelTextProperty); }
			set { SetValue(YLabelTextProperty, value); }
		}

		public static readonly DependencyProperty XLabelTextProperty =
			DependencyProperty.Register("XLabelText", typeof (string), typeof (CommandManagerRegistryTree), new PropertyMetadata(null));


		public string XLabelText
		{
			get { return (string) GetValue(XLabelTextProperty); }
			set { SetValue(XLabelTextProperty, value); }
		}


		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			try
			{
                // Paired with the call in finally, which runs even if reading the meters throws.
                Utils.StoreEventArgsStubLoader.SplitStore("LissajousGraph.RefreshTimerTick");

				if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
				{
					ReadMeterPoints();
				}
			}
			finally
			{
                Utils.StoreEventArgsStubLoader.DisconnectDialog();
			}
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (s_refreshTimer == null)
			{
				return;
			}
			if (IsVisible)
			{
				ResetPlotPoints();
				s_refreshTimer.Tick += s_refreshTimer_Tick;
			}
			else
			{
				ResetPlotPoints();
				s_refreshTimer.Tick -= s_refreshTimer_Tick;
			}
		}


		private void ResetPlotPoints()
		{
			double x = 0;
			double y = 0;
			TransformPoint(ref x, ref y);

			for (int i = 0; i < m_plotPoints.PlotPoints.Count; i++)
			{
				m_plotPoints.PlotPoints[i] = new Point(x, y);
			}
			m_plotPoints.InvalidateVisual();
		}

		private void ReadMeterPoints()
		{
			for (int i = 0; i < NumPointsPerMeterPacket; i++)
			{
				// Pair i uses meter FirstMeterNum + 2i for x and the next number for y; with first
				// meter 10 and 3 pairs, the pairs are 10/11, 12/13 and 14/15.
				int meterNum = FirstMeterNum + i * 2;
				double x = MeterSlots.EditorSerializerRegistryTree.LoadControl(meterNum, MeterType);
				double y = MeterSlots.EditorSerializerRegistryTree.LoadControl(meterNum + 1, MeterType);

				// A pair with any NaN is dropped without using up a slot.
				if (double.IsNaN(y) || double.IsNaN(x))
				{
					continue;
				}
				SetPlotPoint(m_plotPoints.PlotPoints, m_plotPointFillIndex, x, y);
				if (++m_plotPointFillIndex >= s_numPlotPoints)
				{
					m_plotPointFillIndex = 0;
				}
			}
			// Handed to the plot as the position of the oldest point.
			m_plotPoints.OldestPointIndex = m_plotPointFillIndex;
			m_plotPoints.InvalidateVisual();
		}

		private void SetPlotPoint(List<Point> pArray, int pStyleIndex, double p, double t)
		{
			// Out-of-range indexes are ignored.
			if (pStyleIndex < 0 || pStyleIndex >= pArray.Count)
			{
				return;
			}
            TransformPoint(ref p, ref t);
			pArray[pStyleIndex] = new Point(p, t);
		}

		private void TransformPoint(ref double p, ref double t)
		{
			// Rotates in polar form. Example: x = y = 1 gives radius 1.414, scaled by 0.7071 to
			// about 1, with its 45-degree angle turned to 90, so equal inputs plot straight up; x
			// = 1, y = 0 lands at about (0.5, 0.5).
			double radius = Math.Sqrt(p * p + t * t);
			double angle = Math.Atan2(t, p);

			radius *= 0.7071;
			// Zoom is applied when a point is stored, so a zoom change affects only points read
			// afterwards.
			radius *= Zoom;
            p = radius * Math.Cos(angle + s_rotation);
            t = radius * Math.Sin(angle + s_rotation);

			double width = 0.5 * m_plotPoints.ActualWidth;
            double halfWidth = width;
			double height = 0.5 * m_plotPoints.ActualHeight;
            double halfHeight = height;
            // Unit radius reaches the half-width and half-height of the plot; Y is subtracted
            // because screen Y grows downward.
            p = halfWidth + p * width;
            t = halfHeight - t * height;
		}

	}
}
