/*
 * User control that copies its MaxDisplayBars value into a MeterViewModel DataContext. The copy
 * happens both when the property changes and when the DataContext changes, so the view model is
 * updated whichever of the two is set last. Any other kind of DataContext is ignored.
 */
using PRIRORA.UIFramework.Assigner;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class BidirectionalMeter : UserControl
    {
        public BidirectionalMeter()
        {
            // The subscription is made before InitializeComponent, so a DataContext set while the
            // XAML loads is still caught.
            this.DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }


        /// <summary>
        /// Defaults to 1. The callback does not run for the default value, so a view model receives
        /// 1 only through a DataContext change.
        /// </summary>
        public static readonly DependencyProperty MaxDisplayBarsProperty =
            DependencyProperty.Register("MaxDisplayBars", typeof(int), typeof(BidirectionalMeter),
            new PropertyMetadata(1, (o, e) =>
            {
                ((BidirectionalMeter)o).InitialiseMaxDisplayBars();
            }));

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            InitialiseMaxDisplayBars();
        }

        private void InitialiseMaxDisplayBars()
        {
            if (this.DataContext is MeterViewModel viewModel)
            {
                viewModel.MaxDisplayBars = MaxDisplayBars;
            }
        }
        public int MaxDisplayBars
        {
            get { return (int)GetValue(MaxDisplayBarsProperty); }
            set { SetValue(MaxDisplayBarsProperty, value); }
        }

    }
}
