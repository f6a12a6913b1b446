/*
 * Builds a BitmapImage from a relative or absolute URI string and freezes it, so it is read-only
 * and shareable across threads.
 */
using System;
using System.Windows.Media.Imaging;

namespace PRIRORA.GUIUtils.Images
{
	public static class BitmapImageEx
	{
		public static BitmapImage MakeFrozenBitmapImage(string uriStr)
		{
			var bmi = new BitmapImage();
			bmi.BeginInit();
			bmi.UriSource = new Uri(uriStr, UriKind.RelativeOrAbsolute );
			bmi.EndInit();
			bmi.Freeze();

			return bmi;
		} // fn

	} // class
} // namespace
