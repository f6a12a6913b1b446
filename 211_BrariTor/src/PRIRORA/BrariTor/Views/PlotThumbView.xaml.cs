/*
 * A WPF user control built on AssignerControlView that exposes its settings as dependency
 * properties, so XAML and bindings can set them. The constructor gives the control a default view
 * model, loads its markup and only then subscribes to DataContextChanged. Any later replacement of
 * the data context sets ViewModelInjected to true. Each CLR property reads or writes its
 * registered dependency property and does nothing else.
 */
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.BrariTor.Helper;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    ///     Interaction logic for PlotThumbView.xaml
    /// </summary>
    public partial class PlotThumbView : AssignerControlView
    {
        public PlotThumbView()
        {
            // The default view model is set before the handler is attached, so this first
            // assignment does not set ViewModelInjected.
            DataContext = new RealAssignerControlViewModel();
            // Runs after the DataContext is set, so bindings in the markup resolve against the
            // default view model from the start.
            InitializeComponent();
            
            // Attached last, so only DataContext changes after construction reach
            // OnDataContextChanged.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        /// <summary>
        /// Registered under the name "PannerMode" with a default of false; bindings and XAML go
        /// through this registration rather than the CLR wrapper below.
        /// </summary>
        static public readonly DependencyProperty PannerModeProperty = DependencyProperty.Register("PannerMode", typeof(bool), typeof(PlotThumbView), new PropertyMetadata(false));

        /// <summary>
        /// Neither this registration nor MaxValue's adds a coercion or validation callback, so the
        /// default range is 0.0 to 10.0 but any pair of values is accepted.
        /// </summary>
        static public readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(PlotThumbView), new PropertyMetadata(0.0));

        static public readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(PlotThumbView), new PropertyMetadata(10.0));

        static public readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(ControlOrientation), typeof(PlotThumbView), new PropertyMetadata(ControlOrientation.Horizontal));

        /// <summary>
        /// Registered without metadata, so a string property like this one defaults to null until
        /// it is set.
        /// </summary>
        static public readonly DependencyProperty ThumbTextProperty =
            DependencyProperty.Register("ThumbText", typeof(string), typeof(PlotThumbView));

        public static readonly DependencyProperty InversedProperty =
            DependencyProperty.Register("Inversed", typeof(bool), typeof(PlotThumbView), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ScaleUpProperty =
            DependencyProperty.Register("ScaleUp", typeof(bool), typeof(PlotThumbView), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to the origin point (0,0).
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty =
            DependencyProperty.Register("DragLocation", typeof(Point), typeof(PlotThumbView), new FrameworkPropertyMetadata(new Point(0,0)));

        public static readonly DependencyProperty VCenterProperty =
            DependencyProperty.Register("VCenter", typeof(bool), typeof(PlotThumbView), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty VBottomProperty =
            DependencyProperty.Register("VBottom", typeof(bool), typeof(PlotThumbView), new FrameworkPropertyMetadata(false));


        /// <summary>
        /// BindsTwoWayByDefault means a binding declared without a Mode also writes changes made
        /// here back to its source.
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty =
            DependencyProperty.Register("LeftRightLimit", typeof(double), typeof(PlotThumbView), new FrameworkPropertyMetadata(0.0, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Runs on every DataContext change after construction, including one made through a
        /// binding or inherited from a parent element.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModelInjected = true;
        }
        /// <summary>
        /// Each wrapper only calls GetValue or SetValue, because WPF sets values through the
        /// dependency property directly and skips these setters.
        /// </summary>
        public bool PannerMode
        {
            get { return (bool)GetValue(PannerModeProperty); }
            set { SetValue(PannerModeProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public ControlOrientation Orientation
        {
            get { return (ControlOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public string ThumbText
        {
            get { return (string)GetValue(ThumbTextProperty); }
            set { SetValue(ThumbTextProperty, value); }
        }

        public bool Inversed
        {
            get { return (bool)GetValue(InversedProperty); }
            set { SetValue(InversedProperty, value); }
        }

        public bool ScaleUp
        {
            get { return (bool)GetValue(ScaleUpProperty); }
            set { SetValue(ScaleUpProperty, value); }
        }

        public Point DragLocation
        {
            get { return (Point)GetValue(DragLocationProperty); }
            set { SetValue(DragLocationProperty, value); }
        }

        public bool VCenter
        {
            get { return (bool)GetValue(VCenterProperty); }
            set { SetValue(VCenterProperty, value); }
        }
        public bool VBottom
        {
            get { return (bool)GetValue(VBottomProperty); }
            set { SetValue(VBottomProperty, value); }
        }

        public double LeftRightLimit
        {
            get { return (double)GetValue(LeftRightLimitProperty); }
            set { SetValue(LeftRightLimitProperty, value); }
        }

    }
    /// <summary>
    /// Handlers with this signature receive the sender and an OutputValueChangedArgs.
    /// </summary>
    public delegate void OutputValueChangedEventHandler(object sender, OutputValueChangedArgs e);
}
