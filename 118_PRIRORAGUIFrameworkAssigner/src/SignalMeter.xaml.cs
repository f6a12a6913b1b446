using System.Windows;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;


namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Interaction logic for SignalMeter.xaml
    /// </summary>
    public partial class SignalMeter : AssignerControlView
    {
        public SignalMeter()
        {
            // The view model is set before InitializeComponent so bindings made while the XAML
            // loads already find it.
            DataContext = new MeterViewModel();

            InitializeComponent();

            // Binds to the view model's MaxDisplayBars through the DataContext set above. The
            // change callback then writes the value back to the same view model.
            SetBinding(MaxDisplayBarsProperty, "MaxDisplayBars");
        }

        /// <summary>
        /// With no default in the metadata, the default is 0. The callback runs only when the value
        /// actually changes.
        /// </summary>
        public static readonly DependencyProperty MaxDisplayBarsProperty =
            DependencyProperty.Register("MaxDisplayBars", typeof (int), typeof (SignalMeter), new PropertyMetadata(OnMaxDisplayBarsPropertyChanged));

        static void OnMaxDisplayBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (SignalMeter)source;
            var vm = meter.DataContext as MeterViewModel;
            // The as-cast leaves a DataContext of any other type alone, so the value is then kept
            // only on the property.
            if (vm != null) vm.MaxDisplayBars = meter.MaxDisplayBars;
        }

        public int MaxDisplayBars
        {
        get { return (int)GetValue(MaxDisplayBarsProperty); }
            set { SetValue(MaxDisplayBarsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LargeScale.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register("LargeScale", typeof (bool), typeof (SignalMeter), new UIPropertyMetadata(false));
        // Using a DependencyProperty as the backing store for PeakHoldVisibility.  This enables animation, styling, binding, etc...

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof (Visibility), typeof (SignalMeter), new UIPropertyMetadata(Visibility.Visible));
        // Using a DependencyProperty as the backing store for LazyUpdate.  This enables animation, styling, binding, etc...

        public static readonly DependencyProperty LazyUpdateProperty =
            DependencyProperty.Register("LazyUpdate", typeof (bool), typeof (SignalMeter), new UIPropertyMetadata(false));

        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        public bool LazyUpdate
        {
            get { return (bool)GetValue(LazyUpdateProperty); }
            set { SetValue(LazyUpdateProperty, value); }
        }

    }

}
