using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Removes any given number of characters from the string. A paramter of '1' would give you a string trimmed by 1 character
    /// </summary>
    public sealed class StringWithoutPrefixConverter : IValueConverter
    {
        private static readonly StringWithoutPrefixConverter s_instance = new StringWithoutPrefixConverter();

        /// <summary>
        /// Provides a singleton instance to avoid unnecessary extra instances being created.
        /// </summary>
        public static StringWithoutPrefixConverter Instance
        {
            get
            {
                return s_instance;
            }
        }

        #region IValueConverter Members
         
        /// <summary>
        /// Converts a string to one without the number of leading characters given by the parameter integer string. This parameter is passed in as a string (i.e. quotes are required).
        /// E.g. Converting 'test' with 'Parameter="2"' would result in 'st'
        /// </summary>
        /// <seealso cref="Convert(object,System.Type,object,System.Globalization.CultureInfo)"/>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = value as string;

            if (result != null)
            {
                if(result.Length==0 || parameter==null)
                {
                    return result;
                }
                int number_of_chars;
                if (!int.TryParse(parameter.ToString(), out number_of_chars))
                {
                  return result;
                }

                // A count longer than the text returns the text unchanged rather than an empty
                // string. A count equal to the length returns "".
                if (number_of_chars > result.Length)
                {
                    return result;
                }
                // For example 'test' with "1" keeps length 4-1=3, giving 'est'. A negative count
                // makes Substring throw.
                return result.Substring(number_of_chars, result.Length - number_of_chars);
            }

            // A value that is not a string gives null rather than UnsetValue.
            return null;
        }

        /// <summary>
        /// Not supported since this is an one way converter
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringToPrefixConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
