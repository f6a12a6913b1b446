/*
 * Maps a RemoteDeviceViewModel to a relative banner image path for use in WPF bindings. Convert
 * tests the model's Classification.Name against a fixed run of StartsWith prefixes in order, and
 * the first match returns its path. Input that is not a view model yields an empty string. A null
 * classification, or a name with no matching prefix, yields the generic banner. One shared
 * Instance serves all bindings, and the conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.SolraLor.ViewModels.Remotes;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    /// <summary>
    ///     Converts a <see cref="RemoteDeviceViewModel" /> into the banner image path.
    /// </summary>
    public class DanteDeviceViewModelToBannerImagePathConverter : IValueConverter
    {
        /// <summary>
        ///     Gets the <see cref="DanteDeviceViewModelToBannerImagePathConverter" />.
        /// </summary>
        /// <value>
        ///     The <see cref="DanteDeviceViewModelToBannerImagePathConverter" />.
        /// </value>
        public static DanteDeviceViewModelToBannerImagePathConverter Instance { get; } = new DanteDeviceViewModelToBannerImagePathConverter();

        /// <summary>
        ///     Converts a <see cref="RemoteDeviceViewModel" /> into the banner path.
        /// </summary>
        /// <param name="value">The <see cref="RemoteDeviceViewModel" /> to convert into a <see cref="string" />.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>The banner image path.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other object type returns an empty path, not the generic banner, so the
            // bound image shows nothing.
            if (!(value is RemoteDeviceViewModel remoteDeviceViewModel))
                return "";

            // With no classification every prefix test is skipped and the generic banner is
            // returned. Name itself must be non-null, since StartsWith is called on it directly.
            if (remoteDeviceViewModel.Classification != null)
            {
                // Stage Boxes
                if (remoteDeviceViewModel.Classification.Name.StartsWith("SB 16.12"))
                    return @"Common\Banners\SB1612_IO_banner.png";

                // Prefix matching means variants share their base model's banner; for example "SB
                // 32.24 B" matches here and gets the SB3224 image.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("SB 32.24"))
                    return @"Common\Banners\SB3224_IO_banner.png";

                // StartsWith(string) compares case-sensitively under the current culture, so "16
                // in Dante Stage Box" would miss this test.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("16 In Dante Stage Box"))
                    return @"Common\Banners\NetIO_SBi16_2017_banner.png";

                // "8 I/O Dante Stage Box (Compensated)" also starts with this prefix and so gets
                // the same banner.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("8 I/O Dante Stage Box"))
                    return @"Common\Banners\NetIO_SB88_2017_banner.png";

                // Bridges
                if (remoteDeviceViewModel.Classification.Name.StartsWith("MADI Bridge"))
                    return @"Common\Banners\MADIBridge_2017_banner.png";

                // Expanders
                if (remoteDeviceViewModel.Classification.Name.StartsWith("Live Dante Expansion"))
                    return @"Common\Banners\Live_ConsoleLink_03_banner.png";

                // Any name beginning with this prefix matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("BLII Bridge"))
                    return @"Common\Banners\Live_BLIIBridge_banner.png";

                // Any name beginning with this prefix matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("XL Bridge"))
                    return @"Common\Banners\XLightBridge_banner.png";

                // System T
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ZenleLin"))
                    return @"Common\Banners\SystemT_ZenleLin_banner.png";

                // "ZenleLin" has no space, so it never matches "ZenleLin SRC"; these two tests can
                // be reordered freely.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ZenleLin SRC"))
                    return @"Common\Banners\SystemT_ZenleLin_SRC_banner.png";

                //Tempest
                if (remoteDeviceViewModel.Classification.Name.StartsWith("A16.D16"))
                    return @"Common\Banners\A16D16_IO_banner.png";

                // "A16.D16" and "A32" share no prefix, so their order does not change the result.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("A32"))
                    return @"Common\Banners\A32_IO_banner.png";

                // Any name starting with "D64" matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("D64"))
                    return @"Common\Banners\D64_IO_banner.png";

                // Any name starting with "GPIO32" matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("GPIO32"))
                    return @"Common\Banners\GPIO32_IO_banner.png";

                // Any name starting with "PatchR" matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("PatchR"))
                    return @"Common\Banners\PatchR_IO_banner.png";

                //Renvelia
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ANI22"))
                    return @"Common\Banners\Renvelia_Ani22_banner.png";

                // "ANI22" and "ANI4IN" differ at their fourth character, so a name can match at
                // most one of them.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ANI4IN"))
                    return @"Common\Banners\Renvelia_Ani4In_banner.png";

                // "AD4D" and "AD4Q" differ only in the last letter, so each name hits exactly one
                // or neither.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("AD4D"))
                    return @"Common\Banners\Renvelia_AD4D_Banner.png";

                // Any name starting with "AD4Q" matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("AD4Q"))
                    return @"Common\Banners\Renvelia_AD4Q_Banner.png";

                // "ULXD4D" and "ULXD4Q" likewise differ only in the final character.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ULXD4D"))
                    return @"Common\Banners\Renvelia_ULXD4D_Banner.png";

                // Any name starting with "ULXD4Q" matches, whatever follows it.
                if (remoteDeviceViewModel.Classification.Name.StartsWith("ULXD4Q"))
                    return @"Common\Banners\Renvelia_ULXD4Q_Banner.png";
            }

            // Reached for a null classification or an unmatched name; for example "Madi Bridge"
            // differs in case from "MADI Bridge" and lands here.
            return @"Common\Banners\GenericDante_banner.png";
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
            // Any binding using this converter must be one-way, since a write-back reaches this
            // throw.
            throw new NotSupportedException();
        }
    }
}
