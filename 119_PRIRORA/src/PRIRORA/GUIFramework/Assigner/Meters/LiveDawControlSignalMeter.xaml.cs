/*
 * A WPF user control that swaps the margin around its meter scale between two fixed thicknesses,
 * based on whether its height is above 400, and exposes that margin as a dependency property its
 * XAML can bind to.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LiveDawControlSignalMeter.xaml.
    /// </summary>
    public partial class LiveDawControlSignalMeter : UserControl
    {
        /// <summary>
        /// Only heights strictly greater than this switch to the expanded margin, so a height of
        /// exactly 400 keeps the normal one.
        /// </summary>
        private const double ExpandedHeightThreshold = 400;
        private static readonly Thickness s_normalScaleMargin = new Thickness(0, 16, 0, 6);
        private static readonly Thickness s_expandedScaleMargin = new Thickness(0, 28, 0, 18);

        /// <summary>
        /// The default is the normal margin, which applies until the first SizeChanged event.
        /// </summary>
        public static readonly DependencyProperty MeterScaleMarginProperty =
            DependencyProperty.Register(
                nameof(MeterScaleMargin),
                typeof(Thickness),
                typeof(LiveDawControlSignalMeter),
                new PropertyMetadata(s_normalScaleMargin));

        public LiveDawControlSignalMeter()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, a height of 450 gives top 28 and bottom 18, while 300 gives top 16 and
            // bottom 6.
            MeterScaleMargin = e.NewSize.Height > ExpandedHeightThreshold
                ? s_expandedScaleMargin
                : s_normalScaleMargin;
        }

        public Thickness MeterScaleMargin
        {
            get { return (Thickness)GetValue(MeterScaleMarginProperty); }
            set { SetValue(MeterScaleMarginProperty, value); }
        }
    }
}
