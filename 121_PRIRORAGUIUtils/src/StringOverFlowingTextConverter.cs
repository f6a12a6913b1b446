using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.UtilsLib.Strings;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Convert a string to one in which the final width does not exceed the first input element
    /// </summary>
    public sealed class StringOverflowingTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Provide a singleton of the converter
        /// </summary>
        public static StringOverflowingTextConverter Instance { get; } = new StringOverflowingTextConverter();

        /// <summary>
        /// Provide a 'Width' input property of a UI element, and a string to be converted, and another boolean
        /// to indicate whether the Width property provided is when it hasn't been 
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Two bindings are the control and the text; an optional third boolean tells whether
            // data is available.
            if (values.Length < 2 || values.Length > 3)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringOverflowingTextConverter: incorrect number of input values");
                return DependencyProperty.UnsetValue;
            }

            string displayString = values[1] as string;
            // Without the third value the data is treated as available. A third value that is not
            // a bool makes the cast throw.
            bool isDataAvailable = (values.Length != 3) || ((bool)values[2]);

            OverflowTextFrameworkControl controlType;
            string resource = parameter as string;
            // The parameter has to name an OverflowTextFrameworkControl member. Otherwise, or when
            // the text is empty, the text is returned unchanged.
            if (resource != null && !string.IsNullOrEmpty(resource) && !String.IsNullOrEmpty(displayString) &&
                Enum.TryParse(resource, out controlType))
            {
                switch (controlType)
                {
                    case OverflowTextFrameworkControl.TextBlock:
                        TextBlock tb = values[0] as TextBlock;
                        if (tb == null)
                            return displayString;
                        // Trimming is turned off so the control shows the compacted text at full
                        // length and does not add an ellipsis to it.
                        tb.TextTrimming = TextTrimming.None; //override the text trimming to let us format the width
                        // An unset (NaN) Width falls back to the rendered ActualWidth, which is 0
                        // before layout, so compaction then runs as far as it can go.
                        return CompactToWidth(displayString, double.IsNaN(tb.Width) ? tb.ActualWidth : tb.Width,
                          tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch, tb.FontSize, isDataAvailable);
                    case OverflowTextFrameworkControl.TextBox:
                        TextBox tbx = values[0] as TextBox;
                        if (tbx == null)
                            return displayString;
                        return CompactToWidth(displayString, double.IsNaN(tbx.Width) ? tbx.ActualWidth : tbx.Width,
                          tbx.FontFamily, tbx.FontStyle, tbx.FontWeight, tbx.FontStretch, tbx.FontSize, isDataAvailable);
                }
            }

            return displayString;
        }

        private static string CompactToWidth(string displayString, double maxWidth, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize, bool isDataAvailable)
        {
            string text = displayString;
            do
            {
                FormattedText r = new FormattedText(displayString,
                    CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily, fontStyle, fontWeight, fontStretch), fontSize,
                    Brushes.Black, new NumberSubstitution(), 1.0);

                if (r.Width <= maxWidth)
                {
                    return displayString;
                }

                text = displayString;
                if (displayString.Length <= 1)
                    break;

                string abbreviated;
                // Only the lowercase case equivalent is passed here, unlike
                // StringCompactConverter, which keeps the abbreviation's own case.
                if (StringCompactLibrary.AbbreviateWords(text, out abbreviated,
                    AbbreviationInvariantCaseEquivalent.LowerInvariant))
                {
                    return CompactToWidth(abbreviated, maxWidth, fontFamily, fontStyle, fontWeight, fontStretch,
                        fontSize, isDataAvailable);
                }

                // The isDataAvailable flag is passed through to RemoveVowels and controls how it
                // removes them.
                text = StringCompactLibrary.RemoveVowels(displayString, isDataAvailable);
                if (String.IsNullOrEmpty(text))
                    break;

                displayString = text;
            } while (true);

            return text;
        }

        /// <summary>
        /// Not supported since this is an one way converter
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringOverflowingTextConverter: ConvertBack not supported");
            return new object[] { DependencyProperty.UnsetValue };
        }
    }
}
