/*
 * Multi-value WPF converter that picks a cached effects image from BitmapImageCache's Fx category.
 * values[0] must be an EffectsRackType and values[1] an FxImageType. Banner and icon types read
 * their path from a static table. Meter types also need values[2] as a LedStatus and values[3] as
 * an FxImagePartType, which AddCommand uses to pick one of eight meter tables. Wrong types, too
 * few values or a missing table entry give DependencyProperty.UnsetValue rather than an exception.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils.Images
{
    /// <summary>
    /// Converts an effects rack type and an effects image type (and, for meters, an LED status
    /// and an image part) to a cached bitmap image.</summary>
    public class BitmapVUMeterImageMultiValueConverter : IMultiValueConverter
    {
        private static readonly BitmapVUMeterImageMultiValueConverter s_instance = new BitmapVUMeterImageMultiValueConverter();
        public static BitmapVUMeterImageMultiValueConverter Instance => s_instance;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var relUri = string.Empty;
            var category = BitmapImageCache.ImageCategory.Fx;
            EffectsRackType rackType;
            BitmapImageCache.FxImageType typeToConvertToImage;

            // Fewer than two values can happen while the bindings are still resolving; no image is
            // shown until both are present.
            if (values == null || values.Length < 2)
            {
                return DependencyProperty.UnsetValue;
            }

            var valueAtIndex0 = values[0];
            var valueAtIndex1 = values[1];

            // Type checks with is, unlike the casts in BitmapImageConverter, so a value of the
            // wrong type yields no image instead of throwing.
            if (valueAtIndex0 is EffectsRackType effectsRackValue)
            {
                rackType = effectsRackValue;

            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            if (valueAtIndex1 is BitmapImageCache.FxImageType fxImageValue)
            {
                typeToConvertToImage = fxImageValue;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }


            // Unset matches no case and leaves relUri empty, which the check below turns into
            // UnsetValue.
            switch (typeToConvertToImage)
            {
                case BitmapImageCache.FxImageType.Banner:
                    FxImageBanners.UriDictionary.TryGetValue(rackType, out relUri);
                    break;
                case BitmapImageCache.FxImageType.Icon:
                    FxImageIcons.UriDictionary.TryGetValue(rackType, out relUri);
                    break;
                case BitmapImageCache.FxImageType.SmallScreenBanner:
                    FxSmallScreenImageBanners.UriDictionary.TryGetValue(rackType, out relUri);
                    break;
                case BitmapImageCache.FxImageType.Meter:
                case BitmapImageCache.FxImageType.SmallScreenMeter:
                    // Meter types read values[2] and values[3]; a binding with fewer values
                    // yields no image.
                    relUri = values.Length >= 4 ? AddCommand(rackType, typeToConvertToImage, values[2], values[3]) : string.Empty;
                    break;
            }


            // A failed TryGetValue sets relUri to null, so a rack type missing from a table also
            // ends here.
            if (string.IsNullOrWhiteSpace(relUri))
            {
                return DependencyProperty.UnsetValue;
            }

            // Absolute URIs are used as-is; relative ones are joined to the Fx image root by
            // GetImage.
            var res = BitmapImageCache.GetImage(category, relUri, !IsAbsUri(relUri));
            return res ?? DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Returns one UnsetValue for each target type, so the binding writes nothing back to its
        /// sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BitmapImageMultiValueConverter: ConvertBack not supported");

            var ret = new object[targetType.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = DependencyProperty.UnsetValue;
            }
            return ret;
        }

        [DebuggerStepThrough]
        private static bool IsAbsUri(string uriString)
        {
            return Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out var uri) && uri.IsAbsoluteUri;
        }

        /// <summary>
        /// Chooses the table by meter kind, LED state and layer, and at most one lookup runs
        /// because the four conditions exclude each other. Example: SmallScreenMeter, LedStatus.Off
        /// and Foreground read UriSCMeterOffForegroundDictionary. A LedStatus other than On or Off,
        /// or a value of the wrong type, returns an empty string.
        /// </summary>
        private string AddCommand(EffectsRackType rackType, BitmapImageCache.FxImageType typeToConvertToImage,
                                                        object VUStatus, object levelToConvertToImage)
        {
            var relUri = string.Empty;
            if (VUStatus != null && VUStatus is LedStatus ledStatus)
            {
                if (levelToConvertToImage != null && levelToConvertToImage is BitmapImageCache.FxImagePartType imagePartType)
                {
                    if (ledStatus == LedStatus.On && imagePartType == BitmapImageCache.FxImagePartType.Background)
                    {
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.Meter)
                        {
                            FxImageMeters.UriMeterOnBackgroundDictionary.TryGetValue(rackType, out relUri);
                        }
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.SmallScreenMeter)
                        {
                            FxSmallScreenMeters.UriSCMeterOnBackgroundDictionary.TryGetValue(rackType, out relUri);
                        }
                    }

                    if (ledStatus == LedStatus.On && imagePartType == BitmapImageCache.FxImagePartType.Foreground)
                    {
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.Meter)
                        {
                            FxImageMeters.UriMeterOnForegroundDictionary.TryGetValue(rackType, out relUri);
                        }
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.SmallScreenMeter)
                        {
                            FxSmallScreenMeters.UriSCMeterOnForegroundDictionary.TryGetValue(rackType, out relUri);
                        }

                    }

                    if (ledStatus == LedStatus.Off && imagePartType == BitmapImageCache.FxImagePartType.Background)
                    {
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.Meter)
                        {
                            FxImageMeters.UriMeterOffBackgroundDictionary.TryGetValue(rackType, out relUri);
                        }
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.SmallScreenMeter)
                        {
                            FxSmallScreenMeters.UriSCMeterOffBackgroundDictionary.TryGetValue(rackType, out relUri);
                        }
                    }

                    if (ledStatus == LedStatus.Off && imagePartType == BitmapImageCache.FxImagePartType.Foreground)
                    {
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.Meter)
                        {
                            FxImageMeters.UriMeterOffForegroundDictionary.TryGetValue(rackType, out relUri);
                        }
                        if (typeToConvertToImage == BitmapImageCache.FxImageType.SmallScreenMeter)
                        {
                            FxSmallScreenMeters.UriSCMeterOffForegroundDictionary.TryGetValue(rackType, out relUri);
                        }
                    }
                }
            }
            return relUri;
        }
    }

}
