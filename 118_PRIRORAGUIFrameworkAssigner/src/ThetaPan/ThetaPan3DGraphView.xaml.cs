/*
 * Draws an obliquely projected cylinder on a WPF canvas. It shows the cylinder outline, a shaded
 * band between a bottom and a top height, a sector on the top face, and an arrow with a vertical
 * line at a pan angle. BindToViewModel binds the dependency properties to the view model, and each
 * property's change callback redraws only the figures that depend on it. RedrawAll stores the
 * canvas size, angles and heights in fields. The incremental handlers compare new values with
 * those fields and redraw only while visible and when the change is more than one pixel or degree.
 * The top face, sector, bottom disc and arrows are built at y = 0 and moved into place with path
 * margins, while the side band and angle line use absolute heights.
 */
namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Shapes;
    using PRIRORA.GUIUtils;
    using PRIRORA.UIFramework.Assigner.ThetaPan;

    /// <summary>
    /// Interaction logic for ThetaPan3DGraphView.xaml.
    /// </summary>
    public partial class ThetaPan3DGraphView : UserControl
    {
        private const double DegToRad = 0.017453292519943295; // Conversion rate from degrees to radians.

        /// <summary>
        /// Measured in canvas pixels, and also used as the divisor that turns PanBottomTop into a
        /// fraction in UpdatePanHeights.
        /// </summary>
        private const double PanBottomTopYThresh = 1.0; // If a pan height changes by more than this, updated...
        private const double PanAngleDegsThresh = 1.0; // If angle changes by more than this, updated...
        /// <summary>
        /// Half-angle of each arrowhead barb, measured from the shaft pointing back toward the
        /// centre.
        /// </summary>
        private const double ArrowPointAngleRads = 25.0 * DegToRad;

        /// <summary>
        /// Canvas height and half the canvas width, set only in RedrawAll and read by every
        /// geometry method.
        /// </summary>
        private double viewHeight;
        private double viewRadius;
        /// <summary>
        /// Screen y (downward from the canvas top) of the pan top and bottom, written only by
        /// UpdatePanHeights when either moves past the threshold.
        /// </summary>
        private double panTopY;
        private double panBottomY;
        /// <summary>
        /// Last drawn angles, used as the baseline that new property values must differ from by
        /// more than PanAngleDegsThresh to cause a redraw.
        /// </summary>
        private double panAngleDegs;
        private double panStartAngleDegs;
        private double panEndAngleDegs;
        /// <summary>
        /// Arrow tip radius sits 2 pixels inside the circle, and the barb length is 15% of the
        /// radius; both are set in RedrawAll.
        /// </summary>
        private double arrowRadius;
        private double arrowLength;

        public ThetaPan3DGraphView()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent because RedrawAll writes into the named path figures
            // it creates.
            this.BindToViewModel();
        }

        /// <summary>
        /// All four height-related properties share OnPanHeightChanged, so a change to either a
        /// value or its validity flag recomputes both pan heights.
        /// </summary>
        public static readonly DependencyProperty PanHeightPercentProperty = DependencyProperty.Register(
          nameof(PanHeightPercent),
          typeof(double),
          typeof(ThetaPan3DGraphView),
          new PropertyMetadata(0.0, (d, e) => ((ThetaPan3DGraphView)d).OnPanHeightChanged()));

        public static readonly DependencyProperty PanHeightIsValidProperty = DependencyProperty.Register(
            nameof(PanHeightIsValid),
            typeof(bool),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(false, (d, e) => ((ThetaPan3DGraphView)d).OnPanHeightChanged()));

        public static readonly DependencyProperty PanBottomTopProperty = DependencyProperty.Register(
            nameof(PanBottomTop),
            typeof(double),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(0.0, (d, e) => ((ThetaPan3DGraphView)d).OnPanHeightChanged()));

        public static readonly DependencyProperty PanBottomTopIsValidProperty = DependencyProperty.Register(
            nameof(PanBottomTopIsValid),
            typeof(bool),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(false, (d, e) => ((ThetaPan3DGraphView)d).OnPanHeightChanged()));

        public static readonly DependencyProperty PanAngleProperty = DependencyProperty.Register(
            nameof(PanAngle),
            typeof(double),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(0.0, (d, e) => ((ThetaPan3DGraphView)d).OnPanAngleChanged()));

        /// <summary>
        /// Declared as double? so the bound arc angle can be null; readers treat null as 0 through
        /// GetValueOrDefault.
        /// </summary>
        public static readonly DependencyProperty PanStartAngleProperty = DependencyProperty.Register(
            nameof(PanStartAngle),
            typeof(double?),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(0.0, (d, e) => ((ThetaPan3DGraphView)d).OnPanStartAngleChanged()));

        public static readonly DependencyProperty PanEndAngleProperty = DependencyProperty.Register(
            nameof(PanEndAngle),
            typeof(double?),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(0.0, (d, e) => ((ThetaPan3DGraphView)d).OnPanEndAngleChanged()));

        /// <summary>
        /// The callback runs only when the value changes, so the pan fills stay unset until a
        /// PanBrush value other than the default is applied, for example by the binding.
        /// </summary>
        public static readonly DependencyProperty PanBrushProperty = DependencyProperty.Register(
            nameof(PanBrush),
            typeof(SolidColorBrush),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(Brushes.White, (d, e) => ((ThetaPan3DGraphView)d).UpdatePanBrushes()));

        /// <summary>
        /// This, InvertedPanSegmentBrush and SoundfieldIsInverted all route to UpdateSegmentBrush,
        /// which picks one brush from the flag.
        /// </summary>
        public static readonly DependencyProperty PanSegmentBrushProperty = DependencyProperty.Register(
            nameof(PanSegmentBrush),
            typeof(SolidColorBrush),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(Brushes.Green, (d, e) => ((ThetaPan3DGraphView)d).UpdateSegmentBrush()));

        public static readonly DependencyProperty InvertedPanSegmentBrushProperty = DependencyProperty.Register(
            nameof(InvertedPanSegmentBrush),
            typeof(SolidColorBrush),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(Brushes.Red, (d, e) => ((ThetaPan3DGraphView)d).UpdateSegmentBrush()));

        public static readonly DependencyProperty SoundfieldIsInvertedProperty = DependencyProperty.Register(
            nameof(SoundfieldIsInverted),
            typeof(bool),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(false, (d, e) => ((ThetaPan3DGraphView)d).UpdateSegmentBrush()));

        /// <summary>
        /// Angular step for every circle, arc and side curve, so changing it triggers a full
        /// RedrawAll; with the default 4, a full circle has 91 points.
        /// </summary>
        public static readonly DependencyProperty CircleResolutionDegProperty = DependencyProperty.Register(
            nameof(CircleResolutionDeg),
            typeof(double),
            typeof(ThetaPan3DGraphView),
            new PropertyMetadata(4.0, (d, e) => ((ThetaPan3DGraphView)d).RedrawAll()));

        /// <summary>
        /// Gets or sets the pan height as a percentage of the view height.
        /// </summary>
        public double PanHeightPercent
        {
            get => (double)this.GetValue(PanHeightPercentProperty);
            set => this.SetValue(PanHeightPercentProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether pan height is valid.
        /// </summary>
        public bool PanHeightIsValid
        {
            get => (bool)this.GetValue(PanHeightIsValidProperty);
            set => this.SetValue(PanHeightIsValidProperty, value);
        }

        /// <summary>
        /// Gets or sets the bottom of the pan as a fraction of the view height, measured from the bottom.
        /// </summary>
        public double PanBottomTop
        {
            get => (double)this.GetValue(PanBottomTopProperty);
            set => this.SetValue(PanBottomTopProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether pan bottom top valid.
        /// </summary>
        public bool PanBottomTopIsValid
        {
            get => (bool)this.GetValue(PanBottomTopIsValidProperty);
            set => this.SetValue(PanBottomTopIsValidProperty, value);
        }

        /// <summary>
        /// Gets or sets the pan angle (degrees).
        /// </summary>
        public double PanAngle
        {
            get => (double)this.GetValue(PanAngleProperty);
            set => this.SetValue(PanAngleProperty, value);
        }

        /// <summary>
        /// Gets or sets the pan start angle (degrees).
        /// </summary>
        public double? PanStartAngle
        {
            get => (double?)this.GetValue(PanStartAngleProperty);
            set => this.SetValue(PanStartAngleProperty, value);
        }

        /// <summary>
        /// Gets or sets the pan end angle (degrees).
        /// </summary>
        public double? PanEndAngle
        {
            get => (double?)this.GetValue(PanEndAngleProperty);
            set => this.SetValue(PanEndAngleProperty, value);
        }

        /// <summary>
        /// Gets or sets the pan background brush.
        /// </summary>
        public SolidColorBrush PanBrush
        {
            get => (SolidColorBrush)this.GetValue(PanBrushProperty);
            set => this.SetValue(PanBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the pan segment brush.
        /// </summary>
        public SolidColorBrush PanSegmentBrush
        {
            get => (SolidColorBrush)this.GetValue(PanSegmentBrushProperty);
            set => this.SetValue(PanSegmentBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the inverted pan segment brush.
        /// </summary>
        public SolidColorBrush InvertedPanSegmentBrush
        {
            get => (SolidColorBrush)this.GetValue(InvertedPanSegmentBrushProperty);
            set => this.SetValue(InvertedPanSegmentBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the soundfield is inverted.
        /// </summary>
        public bool SoundfieldIsInverted
        {
            get => (bool)this.GetValue(SoundfieldIsInvertedProperty);
            set => this.SetValue(SoundfieldIsInvertedProperty, value);
        }

        /// <summary>
        /// Gets or sets the angular step (degrees) used to draw the pan circles...
        /// </summary>
        public double CircleResolutionDeg
        {
            get => (double)this.GetValue(CircleResolutionDegProperty);
            set => this.SetValue(CircleResolutionDegProperty, value);
        }

        /// <summary>
        /// Null when the DataContext is anything other than a ThetaPan3DGraphViewModel.
        /// </summary>
        private ThetaPan3DGraphViewModel GraphVm => this.DataContext as ThetaPan3DGraphViewModel;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => this.BindToViewModel();

        private void OnSizeChanged(object sender, SizeChangedEventArgs e) => this.RedrawAll();

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => this.RedrawAll();

        /// <summary>
        /// Each binding names the view model as its explicit Source, so calling this again after a
        /// DataContext change replaces every binding on the same properties. When there is no
        /// matching view model, nothing is bound or drawn.
        /// </summary>
        private void BindToViewModel()
        {
            var viewModel = this.GraphVm;
            if (viewModel is null) return;

            this.SetBinding(
                PanHeightPercentProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath("PanHeight.Value.InputValue")
                });
            this.SetBinding(
                PanHeightIsValidProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath("PanHeight.OutputValid"),
                    Converter = BoolValidityConverter.Instance
                });
            this.SetBinding(
                PanBottomTopProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath("PanBottomTop.Value.InputValue")
                });
            this.SetBinding(
                PanBottomTopIsValidProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath("PanBottomTop.OutputValid"),
                    Converter = BoolValidityConverter.Instance
                });
            this.SetBinding(
                PanAngleProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath("PanAngle.Value.InputValue")
                });
            this.SetBinding(
                PanStartAngleProperty,
                new Binding { Source = viewModel, Path = new PropertyPath("SourceArc.StartAngle") });
            this.SetBinding(
                PanEndAngleProperty,
                new Binding { Source = viewModel, Path = new PropertyPath("SourceArc.EndAngle") });
            this.SetBinding(
                PanBrushProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath("PanHeight.MainColour"),
                    Converter = LedColourToFillBrushConverter.Instance,
                    ConverterParameter = "Solid"
                });
            this.SetBinding(
                SoundfieldIsInvertedProperty,
                new Binding { Source = viewModel, Path = new PropertyPath("SourceArc.SoundfieldIsInverted") });

            // Redraws with the freshly bound values, because the change callbacks skip work while
            // the control is hidden or below threshold.
            this.RedrawAll();
        }

        /// <summary>
        /// Builds three shades from PanBrush. The top keeps the colour at 0.8 opacity, the side is
        /// 80% of it, and the bottom is 75% of the side. Example: R = 200 gives side 160 and bottom
        /// 120; the byte casts truncate, so 255 becomes 204.
        /// </summary>
        private void UpdatePanBrushes()
        {
            var topBrush = this.PanBrush.Clone();
            // Forces full alpha so that only the brush Opacity controls translucency.
            topBrush.Color = new Color { A = 255, R = topBrush.Color.R, G = topBrush.Color.G, B = topBrush.Color.B };
            topBrush.Opacity = 0.8;
            // Freezing the clone makes it read-only, and each brush here is a clone, so the bound
            // PanBrush itself is never changed.
            topBrush.Freeze();

            var sideBrush = this.PanBrush.Clone();
            sideBrush.Color = new Color { A = 255, R = (byte)(sideBrush.Color.R * 0.8), G = (byte)(sideBrush.Color.G * 0.8), B = (byte)(sideBrush.Color.B * 0.8) };
            sideBrush.Freeze();

            var bottomBrush = this.PanBrush.Clone();
            // Scales the already darkened side colour, so the bottom ends up at 60% of the
            // original.
            bottomBrush.Color = new Color { A = 255, R = (byte)(sideBrush.Color.R * 0.75), G = (byte)(sideBrush.Color.G * 0.75), B = (byte)(sideBrush.Color.B * 0.75) };
            bottomBrush.Freeze();

            this.panTopPath.Fill = topBrush;
            this.panSidePath.Fill = sideBrush;
            this.panBottomPath.Fill = bottomBrush;
        }

        private void UpdateSegmentBrush()
        {
            // The inverted brush replaces the normal one while SoundfieldIsInverted is true, and
            // the result gets the same full-alpha, 0.8-opacity treatment as the top brush.
            var segmentBrush = (this.SoundfieldIsInverted ? this.InvertedPanSegmentBrush : this.PanSegmentBrush).Clone();
            segmentBrush.Color = new Color { A = 255, R = segmentBrush.Color.R, G = segmentBrush.Color.G, B = segmentBrush.Color.B };
            segmentBrush.Opacity = 0.8;
            segmentBrush.Freeze();

            this.segmentPath.Fill = segmentBrush;
        }

        /// <summary>
        /// Oblique projection: depth raises a point by a quarter of its z, so a circle of radius R
        /// becomes an ellipse 2R wide and 0.5R tall. Example: (100, 50, 40) maps to (100, 40).
        /// </summary>
        private Point Project(Point3D point) => new Point(point.X, point.Y - (0.25 * point.Z));

        /// <summary>
        /// Angle 0 gives z = radius, the point drawn highest on the ellipse, and 90 gives the right
        /// edge at x = viewRadius + radius. Centring at x = viewRadius keeps a full-radius circle
        /// between x = 0 and the canvas width.
        /// </summary>
        private Point3D GetCirclePoint3D(double angleDegs, double y, double? radius = null)
        {
            if (radius is null) radius = this.viewRadius;
            var angleRads = angleDegs * DegToRad;
            return new Point3D(
                this.viewRadius + (radius.Value * Math.Sin(angleRads)),
                y,
                radius.Value * Math.Cos(angleRads));
        }

        private Point GetCirclePoint(double angleDegs, double y, double? radius = null)
        {
            return this.Project(this.GetCirclePoint3D(angleDegs, y, radius));
        }

        /// <summary>
        /// The loop includes 360, so when the step divides 360 the last point lands on the start
        /// point and closes the ring. The first segment repeats the start point.
        /// </summary>
        private void DrawCircle(PathFigure figure, double y, double? radius = null)
        {
            figure.Segments.Clear();

            double angleDegs = 0;
            figure.StartPoint = this.GetCirclePoint(angleDegs, y, radius);
            while (angleDegs <= 360)
            {
                figure.Segments.Add(new LineSegment(this.GetCirclePoint(angleDegs, y, radius), true));
                angleDegs += this.CircleResolutionDeg;
            }
        }

        /// <summary>
        /// Builds a pie slice: arc points at every step from start to end, then lines to the centre
        /// and back to the start. isStroked applies only to those two radial lines.
        /// </summary>
        private void DrawSector(
            PathFigure figure,
            double startAngleDegs,
            double endAngleDegs,
            double y,
            bool isStroked = true,
            double? radius = null)
        {
            figure.Segments.Clear();

            // Handles arcs that cross 0. Example: 300 to 60 becomes 300 to 420, a 120-degree
            // sweep.
            if (endAngleDegs < startAngleDegs) endAngleDegs += 360;

            var angleDegs = startAngleDegs;
            figure.StartPoint = this.GetCirclePoint(angleDegs, y, radius);
            while (angleDegs < endAngleDegs)
            {
                figure.Segments.Add(
                    new LineSegment(this.GetCirclePoint(angleDegs, y, radius), true));
                angleDegs += this.CircleResolutionDeg;
            }

            // The stepping stops short of the end when the step does not divide the span. Example:
            // 30 to 120 at 4 degrees ends its loop at 118, so 120 is added here.
            figure.Segments.Add(new LineSegment(this.GetCirclePoint(endAngleDegs, y, radius), true));

            // Radial lines back through the centre...
            this.AddLine(figure.Segments, this.Project(new Point3D(this.viewRadius, y, 0)), isStroked);

            this.AddLine(figure.Segments, figure.StartPoint, isStroked);
        }

        private void DrawLine(
            PathFigure figure,
            Point3D startPoint,
            Point3D endPoint)
        {
            // Clears old segments first because each figure object is reused on every redraw.
            figure.Segments.Clear();

            figure.StartPoint = this.Project(startPoint);
            this.AddLine(figure.Segments, endPoint, true);
        }

        private void AddLine(PathSegmentCollection segments, Point point, bool isStroked = true) => segments.Add(new LineSegment(point, isStroked));

        /// <summary>
        /// Projects the 3D point before adding it, unlike the Point overload, which takes screen
        /// coordinates directly.
        /// </summary>
        private void AddLine(PathSegmentCollection segments, Point3D point, bool isStroked = true) => segments.Add(new LineSegment(this.Project(point), isStroked));

        /// <summary>
        /// Refreshes every cached field even while hidden, so later threshold checks compare
        /// against current values. The return value of UpdatePanHeights is ignored because
        /// everything visible is redrawn anyway.
        /// </summary>
        private void RedrawAll()
        {
            this.viewHeight = this.graphCanvas.ActualHeight;
            this.viewRadius = this.graphCanvas.ActualWidth * 0.5;
            this.panAngleDegs = this.PanAngle;
            this.panStartAngleDegs = this.PanStartAngle.GetValueOrDefault();
            this.panEndAngleDegs = this.PanEndAngle.GetValueOrDefault();
            this.arrowRadius = this.viewRadius - 2;
            this.arrowLength = 0.15 * this.viewRadius;
            this.UpdatePanHeights();

            if (this.IsVisible)
            {
                this.DrawOutline();
                this.DrawPanTop();
                this.DrawPanSide();
                this.DrawArrows();
                this.DrawAngleLine();
            }
        }

        private void OnPanHeightChanged()
        {
            // UpdatePanHeights runs only when visible, so hidden changes are picked up by the
            // RedrawAll that follows a visibility change.
            if (this.IsVisible && this.UpdatePanHeights())
            {
                // The top, segment, bottom and arrow figures are drawn at y = 0 and only need
                // their margins moved. The side band and angle line are built at absolute heights,
                // so they are rebuilt.
                this.UpdatePanMargins();
                this.DrawPanSide();
                this.UpdateArrowMargins();
                this.DrawAngleLine();
            }
        }

        private void OnPanAngleChanged()
        {
            // The comparison is against the last drawn angle, not the previous property value.
            // Example: moving from 10 to 10.5 is skipped and the cache stays at 10; a later 11.2
            // passes and redraws.
            if (this.IsVisible && Math.Abs(this.PanAngle - this.panAngleDegs) > PanAngleDegsThresh)
            {
                this.panAngleDegs = this.PanAngle;
                this.DrawArrows();
                this.DrawAngleLine();
            }
        }

        private void OnPanStartAngleChanged()
        {
            // A null start angle is treated as 0 for both the threshold check and the cached
            // value.
            var panStartAngle = this.PanStartAngle.GetValueOrDefault();
            if (this.IsVisible && Math.Abs(panStartAngle - this.panStartAngleDegs) > PanAngleDegsThresh)
            {
                this.panStartAngleDegs = panStartAngle;
                // Only the top face depends on the arc angles; the side, arrows and angle line are
                // unaffected.
                this.DrawPanTop();
            }
        }

        private void OnPanEndAngleChanged()
        {
            var panEndAngle = this.PanEndAngle.GetValueOrDefault();
            if (this.IsVisible && Math.Abs(panEndAngle - this.panEndAngleDegs) > PanAngleDegsThresh)
            {
                this.panEndAngleDegs = panEndAngle;
                this.DrawPanTop();
            }
        }

        // Updates the pan heights, and returns true if redraw needed...
        private bool UpdatePanHeights()
        {
            // Uses 0.5, the middle height, when the bottom is invalid. Dividing by a threshold of
            // 1.0 leaves the fraction unchanged.
            var panBottomWithLimits = this.PanBottomTopIsValid ? (this.PanBottomTop - 0) / PanBottomTopYThresh : 0.5;
            // An invalid height becomes zero, which puts the top on the bottom.
            var panHeightPercent = this.PanHeightIsValid ? this.PanHeightPercent * 0.01 : 0;

            // Converts from a fraction measured from the bottom to a downward screen y. Example: a
            // height of 200, a bottom of 0.25 and 50% give bottom y 150 and top y 150 - 100 = 50.
            var ypani = (1 - panBottomWithLimits) * this.viewHeight;
            var ypano = ypani - (panHeightPercent * this.viewHeight);
            // Keeps the top inside the canvas. Example: 90% in the case above gives -30, which is
            // raised to 0.
            if (ypano < 0) ypano = 0;

            // Both values are stored together, and only when either has moved by more than one
            // pixel. The returned flag gates the partial redraw in OnPanHeightChanged.
            if (Math.Abs(ypani - this.panBottomY) > PanBottomTopYThresh || Math.Abs(ypano - this.panTopY) > PanBottomTopYThresh)
            {
                this.panBottomY = ypani;
                this.panTopY = ypano;
                return true;
            }

            return false;
        }

        private void DrawOutline()
        {
            // With an offset of zero, the outline coincides with the pan circles. A positive value
            // would widen the base and top rings and push the vertical edges outward.
            double outlineOffset = 0;
            var outlineRadius = this.viewRadius + outlineOffset;

            // The base ring sits at the canvas bottom and the top ring at y = 0. The straight
            // lines join them at x = 0 and x = 2R.
            this.DrawCircle(this.baseCircleFigure, this.viewHeight, outlineRadius);
            this.DrawCircle(this.outlineTopFigure, 0, outlineRadius);
            this.DrawLine(this.outlineLeftFigure, new Point3D(-outlineOffset, 0, 0), new Point3D(-outlineOffset, this.viewHeight, 0));
            this.DrawLine(this.outlineRightFigure, new Point3D((2 * this.viewRadius) + outlineOffset, 0, 0), new Point3D((2 * this.viewRadius) + outlineOffset, this.viewHeight, 0));
        }

        /// <summary>
        /// The top face is split into two pie sectors, the coloured segment from start to end and
        /// the remainder from end back to start, both at y = 0. Example: start 30, end 120 gives a
        /// segment 30 to 120 and a remainder 120 to 390.
        /// </summary>
        private void DrawPanTop()
        {
            // Full disc for the pan bottom, drawn at y = 0 and shifted to panBottomY by its
            // margin.
            this.DrawCircle(this.panBottomFigure, 0);

            var drawSegment = true;
            var segmentIsStroked = true;
            var drawRemainder = true;

            var arcSpan = this.panEndAngleDegs - this.panStartAngleDegs;

            var remainderStart = this.panEndAngleDegs;
            var remainderEnd = this.panStartAngleDegs;

            // An exact zero span draws no segment, and the remainder runs from the start for a
            // full 360 degrees.
            if (arcSpan.Equals(0))
            {
                drawSegment = false;
                this.segmentFigure.Segments.Clear();
                remainderEnd += 360;
            }
            else if (Math.Abs(arcSpan - 360) < PanAngleDegsThresh)
            {
                // A span within one degree of 360 leaves no remainder. The segment's radial lines
                // are not stroked, so no seam shows through the full disc.
                drawRemainder = false;
                this.panTopFigure.Segments.Clear();
                segmentIsStroked = false;
            }

            if (drawSegment)
            {
                this.DrawSector(this.segmentFigure, this.panStartAngleDegs, this.panEndAngleDegs, 0, segmentIsStroked);
            }

            if (drawRemainder)
            {
                this.DrawSector(this.panTopFigure, remainderStart, remainderEnd, 0, false);
            }

            // Positions the freshly drawn y = 0 figures at the current heights.
            this.UpdatePanMargins();
        }

        private void UpdatePanMargins()
        {
            this.panBottomPath.Margin = new Thickness(0, this.panBottomY, 0, 0);
            // The segment and remainder paths share the top offset so that the two sectors stay
            // aligned.
            this.segmentPath.Margin = this.panTopPath.Margin = new Thickness(0, this.panTopY, 0, 0);
        }

        /// <summary>
        /// Outlines the side band as one closed shape. It goes up the left edge, across the top
        /// ellipse from -90 to 90 through angle 0, down the right edge, and back along the same
        /// half of the bottom ellipse. Only the vertical edges are stroked; the curved parts only
        /// bound the fill.
        /// </summary>
        private void DrawPanSide()
        {
            this.panSideFigure.Segments.Clear();
            this.panSideFigure.StartPoint = this.Project(new Point3D(0, this.panBottomY, 0));
            this.AddLine(this.panSideFigure.Segments, new Point3D(0, this.panTopY, 0), true);
            // With a step of 4, this visits 46 angles, from -90 to 90 inclusive.
            for (double angleDegs = -90; angleDegs <= 90; angleDegs += this.CircleResolutionDeg)
            {
                this.AddLine(this.panSideFigure.Segments, this.GetCirclePoint(angleDegs, this.panTopY), false);
            }

            this.AddLine(this.panSideFigure.Segments, new Point3D(2 * this.viewRadius, this.panBottomY, 0), true);
            for (double angleDegs = 90; angleDegs >= -90; angleDegs -= this.CircleResolutionDeg)
            {
                this.AddLine(this.panSideFigure.Segments, this.GetCirclePoint(angleDegs, this.panBottomY), false);
            }
        }

        /// <summary>
        /// Draws the shaft from the centre to a tip on arrowRadius, then a triangle head whose
        /// barbs lie 25 degrees either side of the backward direction. Example: R = 100, L = 15 and
        /// angle 0 give tip (100, 0, 98) and barbs (106.34, 0, 84.41) and (93.66, 0, 84.41).
        /// </summary>
        private void DrawArrows()
        {
            var panAngleRads = this.panAngleDegs * DegToRad;

            this.topArrowFigure.Segments.Clear();
            this.topArrowFigure.StartPoint = this.Project(new Point3D(this.viewRadius, 0, 0));
            var arrowTip = this.GetCirclePoint3D(this.panAngleDegs, 0, this.arrowRadius);
            // Both barbs are rotated copies of the backward unit vector (-sin a, -cos a), turned
            // by +25 and -25 degrees and scaled by arrowLength.
            var arrowPoint1 = new Point3D(
                arrowTip.X + (this.arrowLength * Math.Sin(ArrowPointAngleRads - panAngleRads)),
                arrowTip.Y,
                arrowTip.Z - (this.arrowLength * Math.Cos(ArrowPointAngleRads - panAngleRads)));
            var arrowPoint2 = new Point3D(
                arrowTip.X - (this.arrowLength * Math.Cos((Math.PI / 2.0) - ArrowPointAngleRads - panAngleRads)),
                arrowTip.Y,
                arrowTip.Z - (this.arrowLength * Math.Sin((Math.PI / 2.0) - ArrowPointAngleRads - panAngleRads)));
            this.AddLine(this.topArrowFigure.Segments, arrowTip, true);
            this.AddLine(this.topArrowFigure.Segments, arrowPoint1, true);
            this.AddLine(this.topArrowFigure.Segments, arrowPoint2, true);
            this.AddLine(this.topArrowFigure.Segments, arrowTip, true);

            this.bottomArrowFigure.Segments.Clear();
            this.bottomArrowFigure.StartPoint = this.Project(new Point3D(this.viewRadius, 0, 0));
            // The bottom arrow repeats the top geometry at y = 0 and differs only in the margin
            // that places it at panBottomY.
            var bottomArrowTip = this.GetCirclePoint3D(this.panAngleDegs, 0, this.arrowRadius);
            var bottomArrowPoint1 = new Point3D(arrowPoint1.X, 0, arrowPoint1.Z);
            var bottomArrowPoint2 = new Point3D(arrowPoint2.X, 0, arrowPoint2.Z);
            this.AddLine(this.bottomArrowFigure.Segments, bottomArrowTip, true);
            this.AddLine(this.bottomArrowFigure.Segments, bottomArrowPoint1, true);
            this.AddLine(this.bottomArrowFigure.Segments, bottomArrowPoint2, true);
            this.AddLine(this.bottomArrowFigure.Segments, bottomArrowTip, true);

            this.UpdateArrowMargins();
        }

        /// <summary>
        /// Called from both DrawArrows and OnPanHeightChanged, so the arrows follow height changes
        /// without their geometry being rebuilt.
        /// </summary>
        private void UpdateArrowMargins()
        {
            this.topArrowPath.Margin = new Thickness(0, this.panTopY, 0, 0);
            this.bottomArrowPath.Margin = new Thickness(0, this.panBottomY, 0, 0);
        }

        /// <summary>
        /// A vertical line on the circle at the pan angle from panBottomY up to panTopY, in
        /// absolute coordinates, so it is rebuilt whenever the heights or the angle change.
        /// </summary>
        private void DrawAngleLine() =>
            this.DrawLine(this.angleLineFigure, this.GetCirclePoint3D(this.panAngleDegs, this.panBottomY), this.GetCirclePoint3D(this.panAngleDegs, this.panTopY));
    }
}
