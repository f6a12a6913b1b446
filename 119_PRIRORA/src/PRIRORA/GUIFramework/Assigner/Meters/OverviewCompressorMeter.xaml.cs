/*
 * A WPF user control that loads its markup on construction and exposes one bindable bool,
 * ZoomMode, which defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

using PRIRORA.Utils;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for OverviewCompressorMeter.xaml
    /// </summary>
    public partial class OverviewCompressorMeter : UserControl
    {
        public OverviewCompressorMeter()
        {
            InitializeComponent();
        }
        #region Dependency Properties

        /// <summary>
        /// The registered name "ZoomMode" must match the wrapper property so that XAML and bindings
        /// resolve it.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof(bool), typeof(OverviewCompressorMeter), new PropertyMetadata(false));
        public bool ZoomMode

        {
            // The wrapper only forwards to GetValue and SetValue because WPF bindings and styles
            // set the dependency property directly and skip this code.
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }


        #endregion
    }
}
