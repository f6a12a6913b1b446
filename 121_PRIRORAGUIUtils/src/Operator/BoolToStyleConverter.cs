namespace PRIRORA.GUIUtils.Operator
{
    using global::GUIUtils;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// This class will convert a bool into a style.
    /// </summary>
    public class BoolToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets TrueStyle.
        /// </summary>
        public Style TrueStyle { get; set; }

        /// <summary>
        /// Gets or sets FalseStyle.
        /// </summary>
        public Style FalseStyle { get; set; }

        /// <summary>
        /// Converts a bool into a style.
        /// </summary>
        /// <param name="value">The bool we wish to convert to a style.</param>
        /// <param name="targetType">This is the object type we wish to convert to.</param>
        /// <param name="parameter">This is an object which is not used.</param>
        /// <param name="culture">This is an object of the language we might wish to use; we do not care.</param>
        /// <returns>Returns False style if the boolean value is false, True style if the boolean value is true.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool booleanValue;

            // A value that is not a bool is handled as null and logs the same message.
            if (value != null && value is bool)
            {
                booleanValue = (bool)value;
            }
            else
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "BoolToStyleConverter | value must be non-null.");
                return DependencyProperty.UnsetValue;
            }

            // Both styles must be set even though only one is returned, so a missing style shows
            // up on either flag value.
            if (TrueStyle == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "BoolToStyleConverter | TrueStyle must be non-null.");
                return DependencyProperty.UnsetValue;
            }

            if (FalseStyle == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "BoolToStyleConverter | FalseStyle must be non-null.");
                return DependencyProperty.UnsetValue;
            }
                
            if (!booleanValue)
            {
                return FalseStyle;
            }
            else
            {
                return TrueStyle;
            }
        }

        /// <summary>
        /// One way style conversion only.
        /// </summary>
        /// <param name="value">If you need this implementation, use the value parameter.</param>
        /// <param name="targetType">If you need this implementation, use the targetType parameter.</param>
        /// <param name="parameter">If you need this implementation, use the parameter parameter.</param>
        /// <param name="culture">If you need this implementation, use the culture parameter.</param>
        /// <returns>Returns Unset.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(
                TraceEventType.Error,
                (int)GUIUtilsTraceIDs.NonFatal,
                "BoolToStyleConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }
    }
}
