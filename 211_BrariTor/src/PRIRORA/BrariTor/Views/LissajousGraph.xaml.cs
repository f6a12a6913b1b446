/*
 * Plots pairs of meter readings as an XY trace held in a fixed ring of 1280 points inside
 * m_plotArea. A shared static DispatcherTimer ticks every 40 ms and calls UpdatePlot while the
 * view is visible. Each call reads NumPointsPerMeterPacket X/Y pairs from consecutive meter
 * numbers starting at FirstMeterNum. TransformPoint rotates each pair by 45 degrees, scales it by
 * Zoom and maps it onto the plot area, where it overwrites the oldest point. GraphConfig, Zoom and
 * OutputValid are bound one-way to the view model created in the constructor; a config change
 * resets every point to the centre and recomputes whether the plot is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Threading;

using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace  PRIRORA.BrariTor.Views
{
	/// <summary>
	/// Interaction logic for LissajousGraph.xaml
	/// </summary>
	public partial class LissajousGraph : AssignerControlView
	{
		// ====================================================================
		// Lissajous Graph User Control
		// This control supports two-dimensional graphing of meter data -- one meter
		// serving the X-axis and the other the Y-axis.
		// ====================================================================

		// Private Constants
		private const int c_numPlotPoints = 1280;
		/// <summary>
		/// With this rotation an equal X and Y pair lands on the vertical axis and an opposite
		/// pair, such as (1, -1), lands on the horizontal axis.
		/// </summary>
		private const double c_rotation = Math.PI / 4;

		// Private Variables

		private static DispatcherTimer s_refreshTimer = null;

		/// <summary>
		/// Next ring slot to overwrite; it wraps to 0 at c_numPlotPoints and is handed to the plot
		/// as OldestPointIndex.
		/// </summary>
		private int m_plotIndex;
		
		// Public DependencyProperties:
		//======================================================================
		public static readonly DependencyProperty GraphConfigProperty = DependencyProperty.Register("GraphConfig", typeof(PRIRORA.ViewModel.LissajousGraphViewModel.LissajousGraphConfigStruct), typeof(LissajousGraph), new PropertyMetadata(OnGraphConfigChanged));
		/// <summary>
		/// Scale factor read by TransformPoint on every point; the default is 1.0.
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(LissajousGraph), new PropertyMetadata(1.0));
		
		// Public Properties:
		//======================================================================
		public PRIRORA.ViewModel.LissajousGraphViewModel.LissajousGraphConfigStruct GraphConfig
		{
			get { return (PRIRORA.ViewModel.LissajousGraphViewModel.LissajousGraphConfigStruct)GetValue(GraphConfigProperty); }
			set { SetValue(GraphConfigProperty, value); }
		}
		
		/// <summary>
		/// X channel of the first pair; its Y channel is the next meter number, and each later pair
		/// starts two numbers on.
		/// </summary>
		public int FirstMeterNum
		{
			get { return GraphConfig.FirstMeter.MeterNum; }
		}
		
		public int MeterType
		{
			get { return GraphConfig.FirstMeter.MeterType; }
		}
		
		public int NumPointsPerMeterPacket
		{
			get { return GraphConfig.NumPointsPerMeterPacket; }
		}
		
		/// <summary>
		/// Clears the trace to the centre and re-evaluates visibility, since the new config can
		/// change the meters and the points per packet.
		/// </summary>
		private static void OnGraphConfigChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			LissajousGraph control = source as LissajousGraph;
			
			if (control == null)
			{
				return;
			}
			control.ResetPlotPoints();
			control.UpdatePlotVisibility();
		}
		
		public double Zoom
		{
			get { return (double)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		// Construction:
		//=============================================================
		public LissajousGraph()
		{
			// Set the data context for the xml markup view
			DataContext = new ViewModel.LissajousGraphViewModel();

			// Initialize the xml part of the view
			InitializeComponent();

			// Update assigner controls with parameters from the scroll view model
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				// The zoom view model is loaded on Loaded, and this step is skipped in the
				// designer.
				Loaded += (sender, args) => ((ViewModel.LissajousGraphViewModel)DataContext).LoadZoomViewModel(Scope.GetAssignerScope(this));
			}

			// Start all points at the plot center
			double xcoord = 0.0;
			double ycoord = 0.0;
			// Transforming (0, 0) gives the plot centre in pixels; before layout ActualWidth and
			// ActualHeight are 0, so it gives (0, 0).
			TransformPoint(ref xcoord, ref ycoord);

			m_plotArea.PlotPoints.Clear();
			// Fills the ring to its fixed size; later code only overwrites slots and never adds or
			// removes any.
			for (int i = 0; i < c_numPlotPoints; i++)
			{
				m_plotArea.PlotPoints.Add(new Point(xcoord, ycoord));
			}

			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
					{ Interval = TimeSpan.FromMilliseconds(40), IsEnabled = true };
			}
			
			// These paths resolve against the view model assigned to DataContext above.
			this.SetBinding(OutputValidProperty, "OutputValid", BindingMode.OneWay);
			this.SetBinding(GraphConfigProperty, "GraphConfig", BindingMode.OneWay);
			this.SetBinding(ZoomProperty, "ZoomVm.Value.InputValue", BindingMode.OneWay);
		}

		// Event Handlers
		//=============================================================
		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				Utils.ControlProviderPaneSite.CloseConfig("LissajousGraph.RefreshTimerTick");
			
				if (this.IsVisible && !DesignerProperties.GetIsInDesignMode(this))
				{
					UpdatePlot();
				}
			} finally {
				Utils.ControlProviderPaneSite.DisableNode();
			}
		}

		protected override void OnOutputValidChanged(OutputValidity validity)
		{
			UpdatePlotVisibility();
		}

		/// <summary>
		/// Hidden when the output is not valid or a packet carries no points.
		/// </summary>
		private void UpdatePlotVisibility()
		{
			m_plotArea.Visibility = 
				((OutputValid == OutputValidity.Valid) && (NumPointsPerMeterPacket >= 1)) 
				? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Both branches reset the points to the centre, so a reappearing plot starts clean; the
		/// tick handler stays attached only while the plot is visible.
		/// </summary>
		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (s_refreshTimer == null)
			{
				return;
			}
			if (this.IsVisible)
			{
				ResetPlotPoints();
				s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
			}
			else
			{
				ResetPlotPoints();
				s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
			}
		}

		// Private methods
		//=============================================================
		private void ResetPlotPoints()
		{
			double xcoord = 0;
			double ycoord = 0;
			TransformPoint(ref xcoord, ref ycoord);
			for (int i = 0; i < m_plotArea.PlotPoints.Count; i++)
			{
				m_plotArea.PlotPoints[i] = new Point(xcoord, ycoord);
			}

			m_plotArea.InvalidateVisual();
		}

		private void UpdatePlot()
		{
			// Example: FirstMeterNum 10 with 3 points per packet reads the pairs (10, 11), (12,
			// 13) and (14, 15).
			for (int i = 0; i < NumPointsPerMeterPacket; i++)
			{
				int meterNum = FirstMeterNum + (i * 2);
				double xraw = MeterSlots.AddinLayout.AttachAssistant(meterNum, MeterType);
				double yraw = MeterSlots.AddinLayout.AttachAssistant(meterNum + 1, MeterType);
				// A pair with either value NaN is skipped and does not advance the ring index.
				if (!double.IsNaN(yraw) && !double.IsNaN(xraw))
				{
					SetPlotPoint(m_plotArea.PlotPoints, m_plotIndex, (double)xraw, (double)yraw);
					if (++m_plotIndex >= c_numPlotPoints)
					{
						m_plotIndex = 0;
					}
				}
			}
			// After the loop the index points at the oldest remaining point.
			m_plotArea.OldestPointIndex = m_plotIndex;
			m_plotArea.InvalidateVisual();
		}

		/// <summary>
		/// Out-of-range indices are ignored.
		/// </summary>
		private void SetPlotPoint(List<Point> rows, int i, double xraw, double yraw)
		{
			if (i < 0 || i >= rows.Count)
			{
				return;
			}

			TransformPoint(ref xraw, ref yraw);

			rows[i] = new Point(xraw, yraw);
		}

		/// <summary>
		/// Example with Zoom 1 on a 200 by 100 area: (1, 1) has length √2, which the scaling turns
		/// into about 1, and rotation moves it to 90°, giving (0, 1); this maps to pixel (100, 0),
		/// the top centre.
		/// </summary>
		private void TransformPoint(ref double xraw, ref double yraw)
		{
			// Rotate u/v coordinates 45 degrees
			double length = Math.Sqrt(xraw * xraw + yraw * yraw);
			double phase = Math.Atan2(yraw, xraw);

			// Brings the corners of the unit square, length √2, onto the unit circle, so inputs
			// within ±1 stay inside the plot at Zoom 1.
			length *= 0.7071; // 1/sqrt(2)
			length *= Zoom;

			xraw = length * Math.Cos(phase + c_rotation);
			yraw = length * Math.Sin(phase + c_rotation);


			// Map u/v coordinates onto plot dimensions
			double halfWidth = 0.5 * m_plotArea.ActualWidth;
			double xcenter = halfWidth;
			double halfHeight = 0.5 * m_plotArea.ActualHeight;
			double ycenter = halfHeight;

			xraw = xcenter + xraw*halfWidth;
			// Subtracted because screen Y grows downward.
			yraw = ycenter - yraw*halfHeight;
		}

	}
}
