/*
 * WPF user control that exposes three dependency properties for XAML to set or bind. Only
 * MaxDisplayBars has a change callback, which copies the new value into the control's DataContext
 * when that is a MeterViewModel. PeakHoldVisibility defaults to Visible and FsMode to false, and
 * this code passes neither to the view model.
 */
using PRIRORA.UIFramework.Assigner;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for FenledexMeter.xaml
    /// </summary>
    public partial class FenledexMeter : UserControl
    {
        public FenledexMeter()
        {
            InitializeComponent();
        }

        private static void OnMaxDisplayBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeter meter = (FenledexMeter)source;
            // The as-cast gives null when DataContext is unset or of another type, and the value
            // is then not forwarded; a DataContext assigned later does not get it from here.
            MeterViewModel vm = meter.DataContext as MeterViewModel;

            if (vm != null)
                vm.MaxDisplayBars = meter.MaxDisplayBars;
        }

        /// <summary>
        /// No default value is given, so the int default of 0 applies, and the callback runs only
        /// when the effective value changes from it.
        /// </summary>
        public static readonly DependencyProperty MaxDisplayBarsProperty =
            DependencyProperty.Register("MaxDisplayBars", typeof(int), typeof(FenledexMeter),
                new PropertyMetadata(OnMaxDisplayBarsPropertyChanged));

        public int MaxDisplayBars
        {
            // Bindings and XAML set the dependency property directly without going through this
            // wrapper, so any reaction to changes belongs in the callback.
            get { return (int)GetValue(MaxDisplayBarsProperty); }
            set { SetValue(MaxDisplayBarsProperty, value); }
        }

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(FenledexMeter),
                new UIPropertyMetadata(Visibility.Visible));

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        public static readonly DependencyProperty FsModeProperty =
        DependencyProperty.Register("FsMode", typeof(bool), typeof(FenledexMeter),
           new UIPropertyMetadata(false));

        public bool FsMode
        {
            get { return (bool)GetValue(FsModeProperty); }
            set { SetValue(FsModeProperty, value); }
        }
    }
}
