/*
 * Draws an XY trace from pairs of meter values into a fixed ring of 1280 points held by
 * LissajousPlot. A shared 40 ms DispatcherTimer, hooked up only while the control is visible,
 * calls UpdatePlot. UpdatePlot reads NumPointsPerMeterPacket pairs starting at FirstMeterNum,
 * converts each pair to pixels with TransformPoint and overwrites the oldest points. Showing or
 * hiding the control, or assigning a new GraphConfig, moves every point back to the centre.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.LissajousGraphViewModel;
using System.Runtime.CompilerServices;
using PRIRORA.MeterSlotsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for LissajousGraph.xaml
    /// </summary>
    public partial class FileSet : UserControl
    {


        /// <summary>
        /// Length of the ring; when it is full, the oldest point is overwritten first.
        /// </summary>
        const int s_numPlotPoints = 1280;
        /// <summary>
        /// Turns the trace by 45 degrees, so equal x and y values lie on the vertical axis.
        /// </summary>
        const double s_rotation = Math.PI/4;
        static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Next slot to overwrite, which is also the oldest point. It wraps at 1280, and ResetPlot
        /// leaves it unchanged.
        /// </summary>
        int m_currentPlotPoints;




        public FileSet()
        {
            InitializeComponent();

            // The origin maps to the centre of the plot's current size, so the ring starts as one
            // point repeated.
            double x = 0, y = 0;
            TransformPoint(ref x, ref y);

            LissajousPlot.PlotPoints.Clear();
            for (int i = 0; i < s_numPlotPoints; i++)
            {
                LissajousPlot.PlotPoints.Add(new Point(x, y));
            }

            // The timer is static, so the first instance creates it and it keeps running from then
            // on. Each instance adds its own Tick handler only while it is visible.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                                    {
                                        Interval = TimeSpan.FromMilliseconds(40), 
                                        IsEnabled = true
                                    };

            }
        }


        public static readonly DependencyProperty GraphConfigProperty = DependencyProperty.Register("GraphConfig",
            typeof (LissajousGraphConfigStruct), typeof (FileSet), new PropertyMetadata(OnGraphConfigChanged));

        static void OnGraphConfigChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var lissajousGraph = source as FileSet;
            if (lissajousGraph == null)
                return;

            lissajousGraph.ResetPlot();
        }


        public LissajousGraphConfigStruct GraphConfig
        {
            get { return (LissajousGraphConfigStruct)GetValue(GraphConfigProperty); }
            set { SetValue(GraphConfigProperty, value); }
        }

        /// <summary>
        /// These meter settings are read from GraphConfig again on every access.
        /// </summary>
        public int FirstMeterNum
        {
            get
            {
                var config = (LissajousGraphConfigStruct)GetValue(GraphConfigProperty);
                return config.m_firstMeter.MeterNum;
            }
        }

        public int MeterType
        {
            get
            {
                var config = (LissajousGraphConfigStruct)GetValue(GraphConfigProperty);
                return config.m_firstMeter.MeterType;
            }
        }

        public int NumPointsPerMeterPacket
        {
            get
            {
                var config = (LissajousGraphConfigStruct)GetValue(GraphConfigProperty);
                return config.m_numPointsPerMeterPacket;
            }
        }




        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom",
            typeof (double), typeof (FileSet), new PropertyMetadata(1.0));

        public double Zoom
        {
            get { return (double) GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public static readonly DependencyProperty YLabelTextProperty = DependencyProperty.Register("YLabelText",
            typeof (string), typeof (FileSet), new PropertyMetadata(default(string)));

        public string YLabelText
        {
            get { return (string) GetValue(YLabelTextProperty); }
            set { SetValue(YLabelTextProperty, value); }
        }

        public static readonly DependencyProperty XLabelTextProperty = DependencyProperty.Register("XLabelText",
            typeof (string), typeof (FileSet), new PropertyMetadata(default(string)));

        public string XLabelText
        {
            get { return (string) GetValue(XLabelTextProperty); }
            set { SetValue(XLabelTextProperty, value); }
        }


        /// <summary>
        /// The call before the update and the ExitActivator call in finally stay paired even if
        /// UpdatePlot throws.
        /// </summary>
        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ToolbarEventArgsServerLayout.DisableWindow("LissajousGraph.RefreshTimerTick");
                if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
                {
                    UpdatePlot();
                }
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }




        /// <summary>
        /// Resetting on both show and hide keeps a re-shown plot from displaying an old trace.
        /// Removing a handler that was never added does nothing.
        /// </summary>
        void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (s_refreshTimer == null)
                return;

            if (IsVisible)
            {
                ResetPlot();
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else
            {
                ResetPlot();
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }


        void ResetPlot()
        {
            double x = 0, y = 0;
            TransformPoint(ref x, ref y);

            for (int i = 0; i < LissajousPlot.PlotPoints.Count; i++)
            {
                LissajousPlot.PlotPoints[i] = new Point(x, y);
            }
            LissajousPlot.InvalidateVisual();
        }


        void UpdatePlot()
        {
            // Pair n uses meter FirstMeterNum + 2n for x and the next meter for y. For example,
            // first meter 10 with 3 points per packet reads 10/11, 12/13 and 14/15.
            for (int pos = 0; pos < NumPointsPerMeterPacket; pos++)
            {
                int meterNum = FirstMeterNum + pos*2;
                double x = AspectLayoutServerLayout.QuoteReference(meterNum, MeterType);
                double y = AspectLayoutServerLayout.QuoteReference(meterNum + 1, MeterType);
                // A pair with either value NaN is skipped without using a slot, so a tick can add
                // fewer points than the packet size.
                if (double.IsNaN( y) || double.IsNaN(x))
                    continue;

                SetPlotPoint(LissajousPlot.PlotPoints, m_currentPlotPoints, x, y);
                if (++m_currentPlotPoints >= s_numPlotPoints)
                    m_currentPlotPoints = 0;
            }

            // The slot about to be overwritten is the oldest one, which tells the plot where the
            // trace starts.
            LissajousPlot.OldestPointIndex = m_currentPlotPoints;
            LissajousPlot.InvalidateVisual();
        }

        void SetPlotPoint(List<Point> pointCollection, int index, double x, double y)
        {
            // Out-of-range indices are ignored. m_currentPlotPoints stays in range while
            // PlotPoints holds the 1280 entries the constructor added.
            if (index < 0 || index >= pointCollection.Count)
                return;

            TransformPoint(ref x, ref y);
            pointCollection[index] = new Point(x, y);
        }

        /// <summary>
        /// With Zoom 1, input (1,0) has r 1, is scaled to 0.7071 and turned 45 degrees to (0.5,
        /// 0.5), landing three quarters across and a quarter down. Input (1,1) lands at top centre,
        /// and (1,-1) at the middle of the right edge.
        /// </summary>
        void TransformPoint(ref double x, ref double y)
        {
            double r = Math.Sqrt(x*x + y*y);
            double theta = Math.Atan2(y, x);
            r *= 0.7071;

            r *= Zoom;

            x = r*Math.Cos(theta + s_rotation);
            y = r*Math.Sin(theta + s_rotation);

            //////////////////////////////////////////////////
            ////    Adjust for the nonsquare monitor
            //////////////////////////////////////////////////
            double xOffset = 0.5*LissajousPlot.ActualWidth;
            double x0 = xOffset;
            double yOffset = 0.5*LissajousPlot.ActualHeight;
            double y0 = yOffset;
            // Each axis uses half of the current ActualWidth or ActualHeight, so stored pixel
            // points match the size the plot had when they were written.
            x = x0 + x*xOffset;
            y = y0 - y*yOffset;
        }
    }
}
