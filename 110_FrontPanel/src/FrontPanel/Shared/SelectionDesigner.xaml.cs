/*
 * Pushes a meter display type to the view model. Whenever the MeterType dependency property
 * changes and the DataContext is a RealAssignerControlViewModel, SetPreferredLaw receives a
 * PaneEventArgsServerLayout built from that type and the fixed range 0 to 10.
 */
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for SelectionDesigner.xaml
    /// </summary>
    public partial class SelectionDesigner
    {
        /// <summary>
        /// The fixed control range sent with every meter type. It matches the default range in
        /// ClientSettings.
        /// </summary>
        public const double MinControlPos = 0.0;
        public const double MaxControlPos = 10.0;

        public static readonly DependencyProperty MeterTypeValueProperty =
            DependencyProperty.Register("MeterType",
                typeof (MeterDisplayType),
                typeof (SelectionDesigner),
                new PropertyMetadata(OnMeterTypeValueChanged));

        public SelectionDesigner()
        {
            InitializeComponent();
        }

        public MeterDisplayType MeterType
        {
            get { return (MeterDisplayType) GetValue(MeterTypeValueProperty); }
            set { SetValue(MeterTypeValueProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes. A DataContext set after the change does not
        /// trigger it, so the view model stays unchanged until MeterType changes again.
        /// </summary>
        private static void OnMeterTypeValueChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var obj = source as SelectionDesigner;
            if (null == obj)
            {
                return;
            }
            var eventVm = obj.DataContext as RealAssignerControlViewModel;
            if (null == eventVm)
            {
                return;
            }
            eventVm.SetPreferredLaw(
                new PaneEventArgsServerLayout(obj.MeterType, MinControlPos, MaxControlPos));
        }
    }
}
