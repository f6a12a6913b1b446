/*
 * Builds a centred, left-to-right FormattedText in normal-weight Arial at the given size (10 by
 * default), using the current culture.
 */
namespace PRIRORA.GUIUtils.Text
{
    using System.Windows;
    using System.Windows.Media;

    public static class FormattedTextUtils
    {
        private static readonly FontFamily defaultFontFamily = new FontFamily("Arial");
        
        public static FormattedText MakeFormattedTextWithDefaults(Visual visual, string textStr, Brush foregroundBrush, double fontSize = 10.0)
        {
            // Pixels per dip come from the DPI of the given visual, so the text matches that
            // visual's display scale.
            return new FormattedText(
                textStr,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(defaultFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                fontSize,
                foregroundBrush,
                VisualTreeHelper.GetDpi(visual).PixelsPerDip)
            {
                TextAlignment = TextAlignment.Center
            };
        }
    }
}
