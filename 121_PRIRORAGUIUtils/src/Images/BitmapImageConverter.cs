/*
 * WPF value converter that turns a bound value into a cached bitmap from BitmapImageCache. A
 * string value is treated as a path in the category given by the converter parameter. Any other
 * value is taken as an EffectsRackType whose banner or icon path is looked up by the FxImageType
 * parameter. If no path or image is found, it returns DependencyProperty.UnsetValue so the binding
 * falls back.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils.Images
{

	/// <summary>
	///   Converts an image path, or an effects rack type, to a cached bitmap image
	/// </summary>
	public class BitmapImageConverter : IValueConverter
	{
		private static readonly BitmapImageConverter s_instance = new BitmapImageConverter();
		public static BitmapImageConverter Instance => s_instance;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var relPath = string.Empty;
			var category = BitmapImageCache.ImageCategory.Uncategorised;
			if (value is string stringValue)
			{
				relPath = stringValue;
				// The parameter must be an ImageCategory; anything else makes this cast throw.
				category = (BitmapImageCache.ImageCategory) parameter;
			}
            else
            {
                category = BitmapImageCache.ImageCategory.Fx;
                // A non-string value must be an EffectsRackType and the parameter an FxImageType,
                // or the casts throw; Meter, SmallScreenMeter and Unset match no case here.
                var typeToConvertToImage = (BitmapImageCache.FxImageType)parameter;
                var rackType = (EffectsRackType)value;
                switch (typeToConvertToImage)
                {
                    case BitmapImageCache.FxImageType.Banner: FxImageBanners.UriDictionary.TryGetValue(rackType, out relPath); break;
                    case BitmapImageCache.FxImageType.Icon: FxImageIcons.UriDictionary.TryGetValue(rackType, out relPath); break;
                    case BitmapImageCache.FxImageType.SmallScreenBanner: FxSmallScreenImageBanners.UriDictionary.TryGetValue(rackType, out relPath); break;
                }
            }

            // This also catches a rack type missing from its table, since a failed TryGetValue
            // sets relPath to null.
            if (string.IsNullOrWhiteSpace(relPath))
			{
				return DependencyProperty.UnsetValue;
			}

			// A path that parses as an absolute URI, such as a full drive path, is used as-is; any
			// other path is joined to the category root.
			var res = BitmapImageCache.GetImage(category, relPath, !IsAbsUri(relPath));
			return res ?? DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		[DebuggerStepThrough]
		private static bool IsAbsUri(string uriString)
		{
			return Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out var uri) && uri.IsAbsoluteUri;
		}
    }
}
