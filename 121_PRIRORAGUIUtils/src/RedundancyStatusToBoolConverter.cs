/*
 * Converts a RedundancyStatus to a bool for WPF bindings by asking the status whether it is
 * active, and turns a bool back into a status through the ToRedundancyStatus extension method.
 * Both directions look only at the value and ignore targetType, parameter and culture. A null
 * value or a value of another type is logged as an error on the shared converter trace source and
 * answered with DependencyProperty.UnsetValue, so the binding gets no value instead of a wrong
 * one.
 */
using PRIRORA.NetworkTypes.Redundancy;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// RedundancyStatusToBoolConverter
    /// </summary>
    public class RedundancyStatusToBoolConverter : IValueConverter
    {
        public RedundancyStatusToBoolConverter() { }

        #region Singleton
        /// <summary>
        /// Built once when the type is initialized. The converter has no fields, so this one
        /// instance can serve every binding that references Instance.
        /// </summary>
        private static readonly RedundancyStatusToBoolConverter s_instance = new RedundancyStatusToBoolConverter();

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static RedundancyStatusToBoolConverter Instance { get { return s_instance; } }
        #endregion

        #region IValueConverter impl
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="targetType">typeof(bool)</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "RedundancyStatusToBoolConverter.Convert: value must be non-null");
                return DependencyProperty.UnsetValue;
            }
            else if (value is RedundancyStatus)
            {
                // The bool comes from RedundancyStatus.IsActive, so what counts as active is
                // decided there and not here.
                return ((RedundancyStatus)value).IsActive();
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "RedundancyStatusToBoolConverter.Convert: Unsupported target type");
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert Back
        /// </summary>
        /// <param name="value">typeof(bool)</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "RedundancyStatusToBoolConverter.ConvertBack: value must be non-null");
                return DependencyProperty.UnsetValue;
            }
            else if (value is bool)
            {
                // The mapping from bool to status is left entirely to the ToRedundancyStatus
                // extension on bool.
                return ((bool)value).ToRedundancyStatus();
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "RedundancyStatusToBoolConverter.ConvertBack: Cannot convert back value");
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
