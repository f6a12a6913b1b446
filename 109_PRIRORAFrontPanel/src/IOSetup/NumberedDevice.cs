/*
 * Pairs a bulk I/O port view model with an integer number. Both are dependency properties, so
 * items can be declared and bound in XAML, and bindings can notice changes. A new instance has a
 * null port and the number 0.
 */
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Device;
using System.Windows.Controls;
using PRIRORA.UtilsLib;
using System.Windows;

namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    using ViewModel;
    using ViewModel.IO.Device;
    using System.Windows;

    public class NumberedDevice : DependencyObject
    {
        public NumberedDevice()
        {
        }

        #region ... Port

        public DeviceBulkIOPortViewModel Port
        {
            get { return (DeviceBulkIOPortViewModel)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        /// <summary>
        /// The default is null, so a NumberedDevice may exist with no port assigned.
        /// </summary>
        public static readonly DependencyProperty PortProperty =
            DependencyProperty.Register("Port", typeof(DeviceBulkIOPortViewModel), typeof(NumberedDevice), new PropertyMetadata(null));

        #endregion ... Port

        #region ... Number

        public int Number
        {
            get { return (int)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        /// <summary>
        /// The default is 0, unlike DeviceView.DeviceNumber, whose default is 1. An unset number
        /// here is therefore not device 1.
        /// </summary>
        public static readonly DependencyProperty NumberProperty =
            DependencyProperty.Register("Number", typeof(int), typeof(NumberedDevice), new PropertyMetadata(0));

        #endregion ... Number
    }
}
