using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    /// <summary>
    ///     Converts a <see cref="RemoteDeviceViewModel" /> into the icon image path.
    /// </summary>
    public class DanteDeviceViewModelToIconImagePathConverter : IValueConverter
    {
        /// <summary>
        /// The converter holds no instance state, so this one shared instance serves every binding.
        /// </summary>
        private static readonly DanteDeviceViewModelToIconImagePathConverter s_instance = new DanteDeviceViewModelToIconImagePathConverter();

        /// <summary>
        ///     Gets the single instance of the <see cref="DanteDeviceViewModelToIconImagePathConverter" />.
        /// </summary>
        /// <value>
        ///     The <see cref="DanteDeviceViewModelToIconImagePathConverter" />.
        /// </value>
        public static DanteDeviceViewModelToIconImagePathConverter Instance => s_instance;

        /// <summary>
        ///     Converts a <see cref="RemoteDeviceViewModel" /> into the icon path.
        /// </summary>
        /// <param name="value">The <see cref="RemoteDeviceViewModel" /> to convert into a <see cref="string" />.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>The icon image path.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other input type yields an empty path rather than throwing.
            if (!(value is RemoteDeviceViewModel remoteDeviceViewModel))
                return "";

            // Only Classification is null-checked; its Name must be non-null, because each
            // StartsWith call dereferences it. A null Classification falls through to the generic
            // icon.
            if (remoteDeviceViewModel.Classification != null)
            {
                // Stage Boxes
                if (remoteDeviceViewModel.Classification.Name.StartsWith("SB 16.12"))
                    return @"Common\Icons\SB1612_IO_icon.png";

                // Prefix tests run in order and the first match wins. "SB 16.12" above also
                // matches "SB 16.12 B", so compensated variants share one icon.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("SB 32.24"))
                    return @"Common\Icons\SB3224_IO_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("16 In Dante Stage Box"))
                    return @"Common\Icons\NetIO_SBi16_2017_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("8 I/O Dante Stage Box"))
                    return @"Common\Icons\NetIO_SB88_2017_icon.png";

                // Bridges
                if (remoteDeviceViewModel.Classification.Name.StartsWith("MADI Bridge"))
                    return @"Common\Icons\MADIBridge_2017_icon.png";

                // Expanders
                if (remoteDeviceViewModel.Classification.Name.StartsWith("Live Dante Expansion"))
                    return @"Common\Icons\LiveConsoleLink_Icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("BLII Bridge"))
                    return @"Common\Icons\Live_BLIIBridge_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("XL Bridge"))
                    return @"Common\Icons\XLightBridge_icon.png";

                // System T
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ZenleLin"))
                    return @"Common\Icons\SystemT_ZenleLin_icon.png";

                // "ZenleLin" has no space, so it never matches "ZenleLin SRC"; their order here
                // does not matter.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ZenleLin SRC"))
                    return @"Common\Icons\SystemT_ZenleLin_SRC_icon.png";

                //Tempest
                if (remoteDeviceViewModel.Classification.Name.StartsWith("A16.D16"))
                    return @"Common\Icons\A16D16_IO_icon.png";

                // Keep this list and its order in step with
                // DanteDeviceViewModelToBannerImagePathConverter, so the icon always matches the
                // banner.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("A32"))
                    return @"Common\Icons\A32_IO_icon.png";
                
                if (remoteDeviceViewModel.Classification.Name.StartsWith("D64"))
                    return @"Common\Icons\D64_IO_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("GPIO32"))
                    return @"Common\Icons\GPIO32_IO_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("PatchR"))
                    return @"Common\Icons\PatchR_IO_icon.png";

                //Renvelia
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ANI22"))
                    return @"Common\Icons\Renvelia_Ani22_icon.png";

                if(remoteDeviceViewModel.Classification.Name.StartsWith("ANI4IN"))
                    return @"Common\Icons\Renvelia_Ani4In_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("AD4D"))
                    return @"Common\Icons\Renvelia_AD4D_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("AD4Q"))
                    return @"Common\Icons\Renvelia_AD4Q_icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("ULXD4D"))
                    return @"Common\Icons\Renvelia_ULXD4D_Icon.png";

                if (remoteDeviceViewModel.Classification.Name.StartsWith("ULXD4Q"))
                    return @"Common\Icons\Renvelia_ULXD4Q_Icon.png";
            }

            // Any unlisted model, or a null Classification, gets the generic Dante icon.
            return @"Common\Icons\GenericDante_icon.png";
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
            // One-way only: a TwoWay or OneWayToSource binding through this converter would throw
            // on every write back.
            throw new NotSupportedException();
        }
    }
}
