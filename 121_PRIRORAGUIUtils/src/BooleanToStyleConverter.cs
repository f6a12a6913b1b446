using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PRIRORA.NetworkTypes;


namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Provides functionality for converting a <see cref="bool"/> to a <see cref="Style"/>.
    /// </summary>
    public class BooleanToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Gets/sets the style to use when <see langword="true"/>.
        /// </summary>
        public Style TrueStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the style to use when <see langword="false"/>.
        /// </summary>
        public Style FalseStyle
        {
            get;
            set;
        }

        #region IValueConverter Members

        /// <summary>
        /// Converts a <see cref="bool"/> to the matching <see cref="Style"/>.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and values that are not bool are logged and give UnsetValue; a style that is
            // not set is returned as null.
            if (value is Boolean)
            {
                var v = (Boolean)value;
                if (!v)
                {
                    return this.FalseStyle;
                }
                else
                {
                    return this.TrueStyle;
                }
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, string.Format("BooleanToStyleConverter.Convert: Cannot convert non-bool value to Style. value is {0}", value));
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not supported since this is an one way converter
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BooleanToStyleConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }


}
