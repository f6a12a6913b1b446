using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using PRIRORA.UtilsLib.Strings;
using PRIRORA.GUIUtils.Text;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Compacts a string to fit in a specific space.
    /// 
    /// Only binds to 2 values, first is string itself, second is a reference to any visual (e.g. TextBlock or UserControl) that contains the Text
    /// 
    /// Optionally you can also specify paremeters in the form of MaxWidth|FontSize|FontWeight e.g. Keyword_Width|200|Normal - where Keyword_Width is a resource in the global resource file.
    /// 
    /// A compact string is formatted, however, does not rely on line wrapping or trimming etc.
    /// </summary>
    public sealed class StringCompactConverter : IMultiValueConverter
    {
        /// <summary>
        /// Provide a singleton instance
        /// </summary>
        public static StringCompactConverter Instance { get; } = new StringCompactConverter();

        /// <summary>
        /// Compacts the bound string so that it fits within the width given in the parameter.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly two bindings yields UnsetValue, so the target falls back
            // to its own value instead of showing a partial result.
            if (values.Length != 2) //Requires exactly 2 inputs
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringCompactConverter: incorrect number of input values");
                return DependencyProperty.UnsetValue;
            }

            string text = values[0] as string;
            Visual r = values[1] as Visual;

            // A null or non-Visual second value is rejected even when the text is null, because
            // the measurement needs a visual.
            if (r == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringCompactConverter: a Visual must be specified");
                return DependencyProperty.UnsetValue;
            }

            if (text != null)
            {
                string compactParameters = parameter as string;
                // With no parameter the text is returned unchanged; no width limit applies.
                if (!string.IsNullOrWhiteSpace(compactParameters))
                {
                    string[] displayProperties = compactParameters.Split(new[] { '|' });

                    int fontSize = 11; //Defaults
                    FontWeight weight = FontWeights.Normal;
                    int maxWidth = Int32.MaxValue;

                    // Parameters are read from the last slot back, so one with fewer parts keeps
                    // the defaults for the parts it leaves out. For example "200|12" gives width
                    // 200, size 12 and Normal weight.
                    if (displayProperties.Length > 3)
                    {
                        string displayFormat = displayProperties[3];
                        try
                        {
                            // The format is applied before measuring, so any text it adds counts
                            // toward the width. For example "{0} items" measures the whole phrase.
                            text = string.Format(CultureInfo.InvariantCulture, displayFormat, text);
                        }
                        catch (Exception)
                        {
                            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Information, 0, "StringCompactConverter: Invalid format string: " + displayFormat);
                        }
                    }
                    if (displayProperties.Length > 2)
                    {
                        // Only "Bold" and "Regular" are matched, and the comparison is case
                        // sensitive; every other word leaves the weight at Normal.
                        switch (displayProperties[2])
                        {
                            case "Bold":
                                weight = FontWeights.Bold;
                                break;
                            case "Regular":
                                weight = FontWeights.Regular;
                                break;
                            default:
                                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Information, 0, "StringCompactConverter: Font weight of " + displayProperties[2] + " not handled, defaulting to Normal");
                                break;
                        }
                    }
                    if (displayProperties.Length > 1)
                    {
                        fontSize = ParseParameter(displayProperties[1], "Font Size", fontSize);
                    }
                    // A string produced by Split always has at least one element, so this branch
                    // runs whenever the parameter is not blank.
                    if (displayProperties.Length > 0)
                    {
                        maxWidth = ParseParameter(displayProperties[0], "Maximum width", maxWidth);
                    }
                    else
                    {
                        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Warning, 0, "StringCompactConverter: wrong number of parameters supplied");
                    }

                    text = Compact(r, text, maxWidth, fontSize, weight);
                }
            }

            return text;
        }

        /// <summary>
        /// A value that cannot be converted is logged and replaced by the default instead of
        /// throwing into the binding.
        /// </summary>
        private static int ParseParameter(string value, string description, int defaultValue)
        {
            try
            {
                return System.Convert.ToInt32(value);
            }
            catch (Exception)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Information, 0, $"StringCompactConverter: {description} of {value} not handled, defaulting to {defaultValue}");
            }

            return defaultValue;
        }

        /// <summary>
        /// Compacts the string until it fits within maxWidth.
        /// This works by abbreviating words, and if thats not possible, then starts removing vowels
        /// </summary>
        /// <param name="visual">The visual to use with which to draw the string (e.g. a TextBlock)</param>
        /// <param name="displayString">string to display</param>
        /// <param name="maxWidth">Maximum width of the string</param>
        /// <param name="fontSize">Font size to use</param>
        /// <param name="fontWeight">Font weight to use</param>
        /// <returns>Formatted (not trimmed) compact string</returns>
        public static string Compact(Visual visual, string displayString, int maxWidth, int fontSize, FontWeight fontWeight)
        {
            string text = displayString;
            do
            {
                // The current candidate is measured on every pass, so each round of vowel removal
                // is checked against the width again.
                FormattedText r = FormattedTextUtils.MakeFormattedTextWithDefaults(visual, displayString, Brushes.Black, fontSize);
                r.SetFontWeight(fontWeight);

                if (r.Width <= maxWidth)
                {
                    return displayString;
                }

                text = displayString;
                // Text of one character or less is returned as it stands even when it is still too
                // wide, which ends the loop.
                if (displayString.Length <= 1)
                    break;

                string abbreviated;
                // Each successful abbreviation restarts the whole procedure on the shorter text,
                // so vowel removal only happens once no more words can be abbreviated.
                if (StringCompactLibrary.AbbreviateWords(text, out abbreviated,
                    AbbreviationInvariantCaseEquivalent.None))
                {
                    return Compact(visual, abbreviated, maxWidth, fontSize, fontWeight);
                }

                text = StringCompactLibrary.RemoveVowels(displayString, true);
                // If removing vowels leaves nothing, the last non-empty candidate is returned
                // rather than an empty string.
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
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringCompactConverter: ConvertBack not supported");
            return new object[] { DependencyProperty.UnsetValue };
        }
    }
}
