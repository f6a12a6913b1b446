/*
 * Base content control for the per-device views. It carries a device number and a device element
 * view model as dependency properties, which can be set or bound in XAML. Derived views read
 * DeviceNumber to decide which device they act on.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.FrontPanel.IOSetup
{
    public class DeviceView : ContentControl
    {
        public DeviceView()
        {
        }

        #region ... DeviceNumber

        public int DeviceNumber
        {
            get { return (int)GetValue(DeviceNumberProperty); }
            set { SetValue(DeviceNumberProperty, value); }
        }

        /// <summary>
        /// The default is 1, not 0. A view whose number is never set therefore acts on device 1,
        /// for example when DeviceSelectorView applies a classification.
        /// </summary>
        public static readonly DependencyProperty DeviceNumberProperty =
            DependencyProperty.Register("DeviceNumber", typeof(int), typeof(DeviceView), new PropertyMetadata(0x1));

        #endregion ... DeviceNumber

        #region ... DeviceElement

        public DeviceElementViewModel DeviceElement
        {
            get { return (DeviceElementViewModel)GetValue(DeviceElementProperty); }
            set { SetValue(DeviceElementProperty, value); }
        }

        /// <summary>
        /// The default is null, so consumers must allow for a view without an element.
        /// </summary>
        public static readonly DependencyProperty DeviceElementProperty =
            DependencyProperty.Register("DeviceElement", typeof(DeviceElementViewModel), typeof(DeviceView), new PropertyMetadata(null));

        #endregion ... DeviceElement
    }
}
