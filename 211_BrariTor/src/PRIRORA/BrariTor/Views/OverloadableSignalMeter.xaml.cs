/*
 * Copies the control's MaxDisplayBars value into a MeterViewModel DataContext. The copy runs both
 * when the property changes and when the DataContext changes, so the view model gets the value
 * whichever is set first. A DataContext of any other type is ignored, and the property defaults to
 * 1.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public partial class OverloadableSignalMeter : UserControl
    {
        public static readonly DependencyProperty MaxDisplayBarsProperty =
            DependencyProperty.Register("MaxDisplayBars",
                typeof(int),
                typeof(OverloadableSignalMeter),
                new PropertyMetadata(1, (d, e) => ((OverloadableSignalMeter)d).CheckComponent()));

        public OverloadableSignalMeter()
        {
            // Subscribed before InitializeComponent so that a DataContext assigned while the
            // markup loads is also handled.
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CheckComponent();
        }

        private void CheckComponent()
        {
            var viewModel = DataContext as MeterViewModel;
            if (viewModel != null)
                viewModel.MaxDisplayBars = MaxDisplayBars;
        }

        public int MaxDisplayBars
        {
            get { return (int)GetValue(MaxDisplayBarsProperty); }
            set { SetValue(MaxDisplayBarsProperty, value); }
        }
    }
}
