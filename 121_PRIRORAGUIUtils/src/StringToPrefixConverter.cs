using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Keeps the given number of leading characters of the string. A paramter of '1' would give you the first character only
    /// </summary>
    public sealed class StringToPrefixConverter : IValueConverter
    {
        private static readonly StringToPrefixConverter s_instance = new StringToPrefixConverter();
        
        /// <summary>
        /// Provides a singleton instance to avoid unnecessary extra instances being created.
        /// </summary>
        public static StringToPrefixConverter Instance
        {
            get
            {
                return s_instance;
            }
        }

        #region IValueConverter Members
         
        /// <summary>
        /// Converts a string to its prefix of the length given by the parameter integer string. This parameter is passed in as a string (i.e. quotes are required).
        /// E.g. Converting 'test' with 'Parameter="2"' would result in 'te'
        /// </summary>
        /// <seealso cref="Convert(object,System.Type,object,System.Globalization.CultureInfo)"/>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = value as string;

            if (result != null)
            {
                // Empty text or a missing parameter returns the input unchanged.
                if(result.Length==0 || parameter==null)
                {
                    return result;
                }
                int number_of_chars;
                // The parameter is read through ToString, so both the string "2" and the integer 2
                // work.
                if (!int.TryParse(parameter.ToString(), out number_of_chars))
                {
                  return result;
                }

                // A count longer than the text returns the whole text. For example 'ab' with "5"
                // gives 'ab'.
                if (number_of_chars > result.Length)
                {
                    return result;
                }
                // A negative count passes the check above and makes Substring throw.
                result = result.Substring(0, number_of_chars);
            }

            // A value that is not a string returns null.
            return result;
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
