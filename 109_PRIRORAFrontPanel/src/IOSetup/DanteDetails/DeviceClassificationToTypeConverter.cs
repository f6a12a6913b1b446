using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.SolraLor.ViewModels.Remotes;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    /// <summary>
    ///     Converts a <see cref="RemoteDeviceViewModel"/> into its type to be shown on the front panel.
    /// </summary>
    public class DeviceClassificationToTypeConverter : IValueConverter
    {
        /// <summary>
        /// Keys are exact model names. A name that is not listed is shown unchanged, so only names
        /// that need a shorter or different label belong here.
        /// </summary>
        private static readonly Dictionary<string, string> s_classificationToTypeMap = new Dictionary<string, string>
        {
             { "8 I/O Dante Stage Box (Compensated)", "SB 8.8 Comp" },
             { "8 I/O Dante Stage Box", "SB 8.8" },
             { "16 In Dante Stage Box (Compensated)", "SB i16 Comp" },
             { "16 In Dante Stage Box", "SB i16" },
             { "SB 16.12 B", "SB 16.12 Comp" },
             { "SB 16.12", "SB 16.12" },
             { "SB 32.24 B", "SB 32.24 Comp" },
             { "SB 32.24", "SB 32.24" },
             { "Live Dante Expansion", "Live Console Dante Expansion" },
             { "ZenleLin", "System T ZenleLin" },
             { "ZenleLin SRC", "System T ZenleLin SRC" },
        };

        /// <summary>
        /// The converter holds no instance state, so this one shared instance serves every binding.
        /// </summary>
        private static readonly DeviceClassificationToTypeConverter s_instance = new DeviceClassificationToTypeConverter();

        /// <summary>
        ///     Gets the single instance of <see cref="DeviceClassificationToTypeConverter"/>.
        /// </summary>
        /// <value>
        ///     The <see cref="DeviceClassificationToTypeConverter"/>.
        /// </value>
        public static DeviceClassificationToTypeConverter Instance => s_instance;

        /// <summary>
        ///     Converts a <see cref="RemoteDeviceViewModel" /> into its type.
        /// </summary>
        /// <param name="value">The <see cref="RemoteDeviceViewModel" /> containing classification name.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>The type of the device to be shown on the front panel.</returns>
        /// <exception cref="NotSupportedException">When cannot be converted.</exception>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the image-path converters, a null or non-RemoteDeviceViewModel input throws
            // rather than falling back.
            if (!(value is RemoteDeviceViewModel deviceViewModel))
                throw new NotSupportedException();

            // Classification must be non-null here; only its Name is tested.
            if (deviceViewModel.Classification.Name == null)
                throw new NotSupportedException();

            string deviceModelName = deviceViewModel.Classification.Name;

            if (s_classificationToTypeMap.ContainsKey(deviceModelName))
            {
                return s_classificationToTypeMap[deviceModelName];
            }

            // An unlisted model shows its raw name, e.g. "A32" is displayed as "A32".
            return deviceModelName;
        }

        /// <summary>
        ///     Is not supported and will throw.
        /// </summary>
        /// <param name="value">Unused.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>Nothing - it throws instead.</returns>
        /// <exception cref="NotSupportedException">This function is not supported</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: any binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
