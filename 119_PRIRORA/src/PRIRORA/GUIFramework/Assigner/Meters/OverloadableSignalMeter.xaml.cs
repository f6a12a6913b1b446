/*
 * A WPF user control that exposes a bar-count limit as a bindable dependency property and copies
 * each new value into its MeterViewModel data context.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using System.Windows;
    using System.Windows.Controls;
    using UIFramework.Assigner;

    /// <summary>
    /// Interaction logic for OverloadableSignalMeter.xaml
    /// </summary>
    public partial class OverloadableSignalMeter : UserControl
    {
        /// <summary>
        /// The metadata sets no default, so the value starts at 0, and the callback runs only when
        /// the value actually changes.
        /// </summary>
        public static readonly DependencyProperty MaxDisplayBarsProperty =
           DependencyProperty.Register("MaxDisplayBars", typeof(int), typeof(OverloadableSignalMeter), new PropertyMetadata(OnMaxDisplayBarsPropertyChanged));

        public OverloadableSignalMeter()
        {
            this.InitializeComponent();
        }

        private static void OnMaxDisplayBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var d = (OverloadableSignalMeter)source;
            // If the data context is null or any other type, the change stays on the control only.
            if (d.DataContext is MeterViewModel vm)
            {
                vm.MaxDisplayBars = d.MaxDisplayBars;
            }
        }

        /// <summary>
        /// The largest number of bars the meter displays.
        /// </summary>
        public int MaxDisplayBars
        {
            get => (int)GetValue(MaxDisplayBarsProperty);
            set => SetValue(MaxDisplayBarsProperty, value);
        }
    }
}
