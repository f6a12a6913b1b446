using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Progress bar drawn as an arc over a background ellipse; the geometry properties below are
    /// recomputed whenever the inputs change, and the template binds to them.
    /// </summary>
    public class CircularProgressBar : ProgressBar
    {
        /// <summary>
        /// The property determines what brush will be used to fill the circle.
        /// Supported WPF brushes are e.g. SolidColorBrush, LinearGradientBrush etc
        /// </summary>
        public static readonly DependencyProperty ArcBarBrushProperty = DependencyProperty.Register(
            "ArcBarBrush", typeof(Brush), typeof(CircularProgressBar), new PropertyMetadata(Brushes.Black));

        public Brush ArcBarBrush
        {
            get { return (Brush)GetValue(ArcBarBrushProperty); }
            set { SetValue(ArcBarBrushProperty, value); }
        }

        /// <summary>
        /// End point of the arc, computed from FillPct.
        /// </summary>
        public static readonly DependencyProperty ArcSegmentPointProperty = DependencyProperty.Register(
            "ArcSegmentPoint",
            typeof(Point),
            typeof(CircularProgressBar),
            new PropertyMetadata(new Point(0, 0)));

        public Point ArcSegmentPoint
        {
            get { return (Point)GetValue(ArcSegmentPointProperty); }
            set { SetValue(ArcSegmentPointProperty, value); }
        }

        /// <summary>
        /// Always set to the radius on both axes, so the arc is circular.
        /// </summary>
        public static readonly DependencyProperty ArcSegmentSizeProperty = DependencyProperty.Register(
            "ArcSegmentSize",
            typeof(Size),
            typeof(CircularProgressBar),
            new PropertyMetadata(new Size(0, 0)));

        public Size ArcSegmentSize
        {
            get { return (Size)GetValue(ArcSegmentSizeProperty); }
            set { SetValue(ArcSegmentSizeProperty, value); }
        }

        /// <summary>
        /// The diameter of the prefect circle
        /// </summary>
        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter",
            typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(0.0, OnPropertyChanged));

        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        /// <summary>
        /// The background ellipse brush
        /// </summary>
        public static readonly DependencyProperty EllipseBackgroundProperty = DependencyProperty.Register(
            "EllipseBackground", typeof(Brush), typeof(CircularProgressBar), new PropertyMetadata(Brushes.White));

        public Brush EllipseBackground
        {
            get { return (Brush)GetValue(EllipseBackgroundProperty); }
            set { SetValue(EllipseBackgroundProperty, value); }
        }

        /// <summary>
        /// The percentage amount the elements should be filled
        /// </summary>
        public static readonly DependencyProperty FillPctProperty = DependencyProperty.Register(
            "FillPct",
            typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(0.0, OnFillPctPropertyChanged));

        /// <summary>
        /// Expected as 0 to 100; the value is multiplied by 0.01 into a fraction of the angle
        /// range.
        /// </summary>
        public double FillPct
        {
            get { return (double)GetValue(FillPctProperty); }
            set { SetValue(FillPctProperty, value); }
        }

        /// <summary>
        /// The IsLargeArc property is one of the required properties for the arc segment (the bar which is added on top of the 'background' ellipse
        /// to indicate the percentage to which the bar should be filled
        /// </summary>
        public static readonly DependencyProperty IsLargeArcProperty = DependencyProperty.Register(
            "IsLargeArc", typeof(bool), typeof(CircularProgressBar), new PropertyMetadata(false));

        public bool IsLargeArc
        {
            get { return (bool)GetValue(IsLargeArcProperty); }
            set { SetValue(IsLargeArcProperty, value); }
        }

        /// <summary>
        /// The property determines what brush will be used for the label text.
        /// </summary>
        public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register(
            "LabelForeground",
            typeof(Brush),
            typeof(CircularProgressBar),
            new PropertyMetadata(Brushes.Black));

        public Brush LabelForeground
        {
            get { return (Brush)GetValue(LabelForegroundProperty); }
            set { SetValue(LabelForegroundProperty, value); }
        }

        /// <summary>
        /// This is the unit textblock which is in the middle of the circle.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            "LabelText", typeof(string), typeof(CircularProgressBar));

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        /// <summary>
        /// Store the position of where the control should end filling
        /// </summary>
        public static readonly DependencyProperty MaxAngleProperty = DependencyProperty.Register(
            "MaxAngle",
            typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(180.0, OnPropertyChanged));

        public double MaxAngle
        {
            get { return (double)GetValue(MaxAngleProperty); }
            set { SetValue(MaxAngleProperty, value); }
        }

        /// <summary>
        /// Store the position of where the control should start filling
        /// </summary>
        public static readonly DependencyProperty MinAngleProperty = DependencyProperty.Register(
            "MinAngle",
            typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(0.0, OnPropertyChanged));

        public double MinAngle
        {
            get { return (double)GetValue(MinAngleProperty); }
            set { SetValue(MinAngleProperty, value); }
        }

        /// <summary>
        /// The Point identifies the first point used to draw an arc. The point is calculated in the FillPctPropertyChanged method
        /// </summary>
        public static readonly DependencyProperty PathFigureStartingPointProperty = DependencyProperty.Register(
            "PathFigureStartingPoint",
            typeof(Point),
            typeof(CircularProgressBar),
            new PropertyMetadata(new Point(0, 0)));

        public Point PathFigureStartingPoint
        {
            get { return (Point)GetValue(PathFigureStartingPointProperty); }
            set { SetValue(PathFigureStartingPointProperty, value); }
        }

        /// <summary>
        /// The radius is calculated in the OnPropertyChanged method. This is not calculated by the user and is therefore set as private.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(0.0));

        /// <summary>
        /// Equals ScaleFactor times Diameter divided by two, e.g. Diameter 100 and ScaleFactor 0.8
        /// give 40.
        /// </summary>
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            private set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// The ScaleFactor scales the radius of the arc relative to the diameter.
        /// Stacking bars with different ScaleFactors gives the appearance that the bars are separated like a target
        /// </summary>
        public static readonly DependencyProperty ScaleFactorProperty = DependencyProperty.Register(
            "ScaleFactor",
            typeof(double),
            typeof(CircularProgressBar),
            new PropertyMetadata(1.0, OnPropertyChanged));

        public double ScaleFactor
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        /// <summary>
        /// The StrokeThickness controls the thickness of the circle. The higher the number, the thicker the circle.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(1.0));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// The SweepDirection determines whether the progress bar fills in a clockwise or anticlockwise direction.
        /// Anticlockwise direction can only be used when the SymmetricalFillFromCentre property is set to false.
        /// </summary>
        public static readonly DependencyProperty SweepDirectionProperty = DependencyProperty.Register(
            "SweepDirection",
            typeof(SweepDirection),
            typeof(CircularProgressBar),
            new PropertyMetadata(SweepDirection.Clockwise, OnPropertyChanged));

        public SweepDirection SweepDirection
        {
            get { return (SweepDirection)GetValue(SweepDirectionProperty); }
            set { SetValue(SweepDirectionProperty, value); }
        }

        /// <summary>
        /// The SymmetricalFillFromCentre determines whether the progress bar fills in either direction from the centre.
        /// This can be used to create a bi-polarised progress bar.
        /// </summary>
        public static readonly DependencyProperty SymmetricalFillFromCentreProperty = DependencyProperty.Register(
            "SymmetricalFillFromCentre", typeof(bool), typeof(CircularProgressBar), new PropertyMetadata(false, OnPropertyChanged));

        public bool SymmetricalFillFromCentre
        {
            get { return (bool)GetValue(SymmetricalFillFromCentreProperty); }
            set { SetValue(SymmetricalFillFromCentreProperty, value); }
        }

        /// <summary>
        /// Any geometry input change recomputes radius and start point, then the fill, since the
        /// fill points depend on both.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject dpdObj, DependencyPropertyChangedEventArgs e)
        {
            var prgsBar = (CircularProgressBar)dpdObj;

            // The centre is always at half the Diameter, so a scaled arc stays centred.
            var halfDiameter = prgsBar.Diameter / 2;
            var radius = (prgsBar.ScaleFactor * prgsBar.Diameter) / 2;
            prgsBar.Radius = radius;
            prgsBar.ArcSegmentSize = new Size(radius, radius);

            //Only need to caluclate the starting point of the arc if the circlular progress bar is fill from one side or the other
            if (!prgsBar.SymmetricalFillFromCentre)
            {
                // Angles are in degrees, measured from the left of the centre; 0 gives the point
                // (centre - radius, centre), 90 gives the top point.
                var angleInRadians = prgsBar.MinAngle * Math.PI / 180;
                var x = halfDiameter - Math.Cos(angleInRadians) * radius;
                var y = halfDiameter - Math.Sin(angleInRadians) * radius;
                prgsBar.PathFigureStartingPoint = new Point(x, y);
            }

            // Call FillPctPropertyChanged to refresh the progress bar
            OnFillPctPropertyChanged(dpdObj, e);
        }

        /// <summary>
        /// Computes the arc end point, plus the start point for symmetric fill, and the large-arc
        /// flag.
        /// </summary>
        private static void OnFillPctPropertyChanged(DependencyObject dpdObj, DependencyPropertyChangedEventArgs e)
        {
            var progBar = (CircularProgressBar)dpdObj;
            double angle;

            if (progBar.SymmetricalFillFromCentre)
            {
                // For symmetric fill the arc grows both ways from the middle of the range, e.g.
                // range 0 to 180 at 50% spans 45 to 135 degrees.
                var midAngle = (progBar.MinAngle + progBar.MaxAngle) / 2.0;
                var symmetricalDeltaAngle = (progBar.MaxAngle - progBar.MinAngle) * progBar.FillPct * 0.01;

                var arcSegmentPointStartingAngle = (midAngle - (symmetricalDeltaAngle / 2.0)) * Math.PI / 180;
                var startingX = AddCommand(progBar, arcSegmentPointStartingAngle);
                var startingY = CheckComponent(progBar, arcSegmentPointStartingAngle);

                progBar.PathFigureStartingPoint = new Point(startingX, startingY);

                var arcSegmentPointEndAngle = (midAngle + (symmetricalDeltaAngle / 2.0)) * Math.PI / 180;
                var arcSegmentPointEndAngleX = AddCommand(progBar, arcSegmentPointEndAngle);
                var arcSegmentPointEndAngleY = CheckComponent(progBar, arcSegmentPointEndAngle);

                progBar.ArcSegmentPoint = new Point(arcSegmentPointEndAngleX, arcSegmentPointEndAngleY);

                angle = symmetricalDeltaAngle;
            }
            else
            {
                // The arc segment point is calculated based on the fill direction and the percentage filled 
                var deltaAngle = (progBar.MaxAngle - progBar.MinAngle) * progBar.FillPct * 0.01;
                // Anticlockwise sweeps from MinAngle backwards across the gap outside the range,
                // e.g. range 0 to 180 at 50% ends at -90 degrees.
                var angle2 = (progBar.SweepDirection == SweepDirection.Clockwise)
                                 ? (deltaAngle + progBar.MinAngle)
                                 : (progBar.MinAngle - ((360 - (progBar.MaxAngle - progBar.MinAngle)) * progBar.FillPct * 0.01));

                // Convert to Radians
                angle2 = angle2 * Math.PI / 180;

                var x = progBar.Diameter / 2 - Math.Cos(angle2) * progBar.Radius;
                var y = progBar.Diameter / 2 - Math.Sin(angle2) * progBar.Radius;

                progBar.ArcSegmentPoint = new Point(x, y);
                // Anticlockwise fill stores its sweep as a negative value, so that branch's
                // flag test compares it with -180.
                angle = (progBar.SweepDirection == SweepDirection.Clockwise)
                            ? deltaAngle
                            : -((360 - (progBar.MaxAngle - progBar.MinAngle)) * progBar.FillPct * 0.01);
            }

            // IsLargeArc is False until the 50% complete position, where upon IsLargeArc is set to True.
            // Else the Arc will not be drawn
            progBar.IsLargeArc = ((progBar.SweepDirection == SweepDirection.Clockwise) || (progBar.SymmetricalFillFromCentre))
                                     ? angle > 180
                                     : angle < -180;
        }

        /// <summary>
        /// X coordinate of an arc point; anticlockwise mirrors it across the vertical centre line.
        /// </summary>
        private static double AddCommand(CircularProgressBar progBar, double angle)
        {
            return progBar.Diameter / 2 + ((progBar.SweepDirection == SweepDirection.Clockwise) ? -Math.Cos(angle) : Math.Cos(angle)) * progBar.Radius;
        }

        /// <summary>
        /// Y coordinate of an arc point; screen Y grows downwards, so positive sines land above the
        /// centre.
        /// </summary>
        private static double CheckComponent(CircularProgressBar progBar, double angle)
        {
            return progBar.Diameter / 2 - Math.Sin(angle) * progBar.Radius;
        }
    }
}
