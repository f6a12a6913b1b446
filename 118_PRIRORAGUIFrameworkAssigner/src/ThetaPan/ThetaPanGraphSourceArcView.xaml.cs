/*
 * Draws an arc from StartAngle to EndAngle around the control's centre, a short radial tick at the
 * arc's midpoint, an optional closed and filled wedge, and a dashed remainder arc spanning the
 * largest allowed angle. The angles come from the view model's StartAngle and EndAngle through
 * bindings that BindViewModel sets whenever the data context is a ThetaPanGraphSourceArcViewModel.
 * UpdateMetrics derives the radius and centre from the current size. UpdateGraph and
 * UpdateRemainder then turn angles into points with ArcPointFromAngle, so the metrics must be
 * refreshed first, which UpdateView does. Changes to the angles or the mode redraw through
 * property-changed callbacks, which do not recompute the metrics.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.UIFramework.Assigner.ThetaPan;

namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
    public partial class ThetaPanGraphSourceArcView : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Changing either angle redraws through UpdateGraph, using the radius and centre that
        /// UpdateMetrics last stored.
        /// </summary>
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle", typeof(double), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(0.0, (_, __) => ((ThetaPanGraphSourceArcView)_).UpdateGraph()));
        public static readonly DependencyProperty EndAngleProperty   = DependencyProperty.Register("EndAngle",   typeof(double), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(0.0, (_, __) => ((ThetaPanGraphSourceArcView)_).UpdateGraph()));

        /// <summary>
        /// The brush and width properties have no change callback, so changing them does not call
        /// UpdateGraph.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(4.0));

        public static readonly DependencyProperty CentreLineLengthProperty   = DependencyProperty.Register("CentreLineLength",   typeof(double),          typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(18.0, (_, __) => ((ThetaPanGraphSourceArcView)_).UpdateGraph()));
        /// <summary>
        /// A change to the remainder's visibility reruns UpdateRemainder, which leaves the
        /// remainder geometry untouched while it is hidden.
        /// </summary>
        public static readonly DependencyProperty RemainderVisibilityProperty = DependencyProperty.Register("RemainderVisibility", typeof(Visibility), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(Visibility.Visible, (_, __) => ((ThetaPanGraphSourceArcView)_).UpdateRemainder()));

        public static readonly DependencyProperty RemainderLineWidthProperty      = DependencyProperty.Register("RemainderLineWidth",      typeof(double),          typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(2.0));
        public static readonly DependencyProperty RemainderStrokeDashArrayProperty = DependencyProperty.Register("RemainderStrokeDashArray", typeof(DoubleCollection), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(new DoubleCollection { 1.0, 2.6 }));

        public static readonly DependencyProperty PieModeProperty     = DependencyProperty.Register("PieMode",     typeof(bool), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(false, (_, __) => ((ThetaPanGraphSourceArcView)_).UpdateGraph()));
        public static readonly DependencyProperty PieFillBrushProperty = DependencyProperty.Register("PieFillBrush", typeof(Brush), typeof(ThetaPanGraphSourceArcView), new PropertyMetadata(Brushes.Gray));

        #endregion

        public double StartAngle { get { return (double)GetValue(StartAngleProperty); } set { SetValue(StartAngleProperty, value); } }
        public double EndAngle { get { return (double)GetValue(EndAngleProperty); } set { SetValue(EndAngleProperty, value); } }
        public Brush LineBrush { get { return (Brush)GetValue(LineBrushProperty); } set { SetValue(LineBrushProperty, value); } }
        public double LineWidth { get { return (double)GetValue(LineWidthProperty); } set { SetValue(LineWidthProperty, value); } }
        public double CentreLineLength { get { return (double)GetValue(CentreLineLengthProperty); } set { SetValue(CentreLineLengthProperty, value); } }
        public Visibility RemainderVisibility { get { return (Visibility)GetValue(RemainderVisibilityProperty); } set { SetValue(RemainderVisibilityProperty, value); } }
        public double RemainderLineWidth { get { return (double)GetValue(RemainderLineWidthProperty); } set { SetValue(RemainderLineWidthProperty, value); } }
        public DoubleCollection RemainderStrokeDashArray { get { return (DoubleCollection)GetValue(RemainderStrokeDashArrayProperty); } set { SetValue(RemainderStrokeDashArrayProperty, value); } }
        public bool PieMode { get { return (bool)GetValue(PieModeProperty); } set { SetValue(PieModeProperty, value); } }
        public Brush PieFillBrush { get { return (Brush)GetValue(PieFillBrushProperty); } set { SetValue(PieFillBrushProperty, value); } }

        /// <summary>
        /// This is the largest span drawn, in degrees. EndAngle is clamped to StartAngle plus this
        /// value, so that a full circle does not end exactly on its own start point.
        /// </summary>
        private const double MaxAngleDifference = 359.5;

        private ThetaPanGraphSourceArcViewModel ArcVm
        {
            // This is null when the data context is missing or is of another type.
            get { return DataContext as ThetaPanGraphSourceArcViewModel; }
        }

        /// <summary>
        /// Only UpdateMetrics writes these two fields, and every point calculation reads them.
        /// </summary>
        private double _actual;             // arc radius: half the smaller of width and height
        private Point  _centre;             // centre of actual space for this view

        public ThetaPanGraphSourceArcView()
        {
            InitializeComponent();

            // This binds only if a suitable data context is already present; otherwise
            // OnDataContextChanged binds later.
            BindViewModel();
            // At construction ActualWidth and ActualHeight are still 0, so the radius is 0 and
            // every point lands at the origin until OnSizeChanged runs UpdateView with the real
            // size.
            UpdateView();
        }

        /// <summary>
        /// Update bindings when the view model's DataContext is changed.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rebinding replaces the earlier bindings on both angle properties, while a data
            // context of another type leaves the old bindings in place.
            BindViewModel();
        }

        /// <summary>
        /// Update arc in response to size change.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change alters the radius and centre, so all the geometry is rebuilt, not only
            // the active arc.
            UpdateView();
        }

        /// <summary>
        /// Bind view dependency properties to those of the view model.
        /// </summary>
        private void BindViewModel()
        {
            var dataContext = ArcVm;
            if (dataContext == null)
                return;

            // TargetNullValue turns a null source angle into 0 degrees.
            SetBinding(StartAngleProperty, new Binding
            {
                Source = dataContext,
                Path = new PropertyPath("StartAngle"),
                TargetNullValue = 0.0
            });
            SetBinding(EndAngleProperty, new Binding
            {
                Source = dataContext,
                Path = new PropertyPath("EndAngle"),
                TargetNullValue = 0.0
            });
        }

        /// <summary>
        /// Calculate a point on an arc for a given angle and radius.
        /// </summary>
        /// <param name="angle">Angle around the centre of the arc in degrees.</param>
        /// <param name="radialDistance">Distance from the centre of the arc to the point.  If null, the arc radius is used.</param>
        private Point ArcPointFromAngle(double angle, double? radialDistance = null)
        {
            // adjust for Cartesian coordinates with origin top-left
            if (radialDistance == null)
                radialDistance = _actual;
            // Zero degrees points straight up and angles grow clockwise, because screen Y grows
            // downward. With centre (50,50) and radius 50, 90 degrees gives (100,50) and 180 gives
            // (50,100).
            var angleInRadians = Math.PI * angle / 180.0;

            return new Point
            {
                X = _centre.X + radialDistance.Value * Math.Sin(angleInRadians),
                Y = _centre.Y - radialDistance.Value * Math.Cos(angleInRadians),
            };
        }

        /// <summary>
        /// Update state of the ThetaPanGraphSourceArcView.
        /// </summary>
        private void UpdateView()
        {
            UpdateMetrics();
            UpdateGraph();
            UpdateRemainder();
        }

        /// <summary>
        /// Update metrics of the ThetaPanGraphSourceArcView.
        /// </summary>
        private void UpdateMetrics()
        {
            // calculate useful constants
            var width = ActualWidth;
            var height = ActualHeight;

            // The radius fits the smaller dimension so the circle stays inside the control: width
            // 200 and height 100 give radius 50 and centre (100,50).
            _actual = 0.5 * Math.Min(width, height);
            _centre.X = 0.5 * width;
            _centre.Y = 0.5 * height;

            // Equal X and Y radii make the segment circular, and UpdateRemainder gives the
            // remainder arc the same size.
            ActiveArcSegment.Size = new Size(_actual, _actual);
        }

        /// <summary>
        /// Update graph for current model.
        /// </summary>
        private void UpdateGraph()
        {
            var start = StartAngle;
            var end = EndAngle;

            // adjust points to more closely account for Cartesian coordinates with origin top-left
            var centreAngle = start + 0.5 * (end - start);
            // The midpoint is taken before clamping, so start 0 and end 360 put the tick at 180
            // while the drawn arc ends at 359.5.
            var maxAngle = start + MaxAngleDifference;
            if (end > maxAngle)
                end = maxAngle;

            ActiveArcPath.StartPoint = ArcPointFromAngle(start);
            ActiveArcSegment.Point = ArcPointFromAngle(end);
            // A span over 180 degrees needs the large-arc flag, or the segment would take the
            // shorter way between the same two points: 0 to 270 is large, and 0 to 90 is not.
            ActiveArcSegment.IsLargeArc = (end - start) > 180;

            // The tick straddles the arc: with the default length of 18 it runs radially from 9
            // inside the radius to 9 outside it.
            var centreOffset = 0.5 * CentreLineLength;
            CentreLinePath.StartPoint = ArcPointFromAngle(centreAngle, _actual - centreOffset);
            CentreLine.Point = ArcPointFromAngle(centreAngle, _actual + centreOffset);

            if (PieMode)
            {
                // In pie mode ArcStartLine ends at the centre, and the figure is closed and
                // filled.
                ArcStartLine.Point = _centre;
                ActiveArcPath.IsClosed = true;
                ActiveArcPath.IsFilled = true;
            }
            else
            {
                // Otherwise ArcStartLine ends on the arc's end point, and the figure is left open
                // and unfilled.
                ArcStartLine.Point = ActiveArcSegment.Point;
                ActiveArcPath.IsClosed = false;
                ActiveArcPath.IsFilled = false;
            }
        }

        /// <summary>
        /// Display the maximum angle allowed for the ThetaPanGraphSourceArcView if the remainder is visible.
        /// </summary>
        private void UpdateRemainder()
        {
            // While hidden, nothing here is recomputed, so the remainder can lag behind size
            // changes until RemainderVisibility becomes Visible again and its callback reruns
            // this.
            if (RemainderVisibility == Visibility.Visible)
            {
                MaxAngleArc.Size = new Size(_actual, _actual);
                // The remainder always spans 0 to MaxAngleDifference, whatever StartAngle and
                // EndAngle are.
                MaxAnglePath.StartPoint = ArcPointFromAngle(0);
                MaxAngleArc.Point = ArcPointFromAngle(MaxAngleDifference);
            }
        }
    }
}
