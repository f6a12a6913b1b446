/*
 * Declares a WPF control that exposes a bindable Style for its progress meter bar.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class BlitsGeneratorProgressMeter
    {
        /// <summary>
        /// The default is looked up once, when the type is first initialised, as the application
        /// resource keyed by the BlitsGeneratorProgressMeterBar type, and is shared by every
        /// instance that sets no style of its own.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MeterBarStyleProperty =
            System.Windows.DependencyProperty.Register(
                nameof(MeterBarStyle),
                typeof(System.Windows.Style),
                typeof(BlitsGeneratorProgressMeter),
                new System.Windows.PropertyMetadata(System.Windows.Application.Current.TryFindResource(typeof(BlitsGeneratorProgressMeterBar))));

        public BlitsGeneratorProgressMeter()
        {
            InitializeComponent();
        }

        public System.Windows.Style MeterBarStyle
        {
            get { return (System.Windows.Style)GetValue(MeterBarStyleProperty); }
            set { SetValue(MeterBarStyleProperty, value); }
        }
    }
}
