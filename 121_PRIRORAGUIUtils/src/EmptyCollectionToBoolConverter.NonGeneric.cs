/*
 * Reports whether a bound collection has zero elements, for one-way WPF bindings. Convert tests
 * null first, then the non-generic ICollection, then ICollection<object>, and returns true only
 * when Count is 0. A null value, any other type, and every ConvertBack call are traced as errors
 * and yield DependencyProperty.UnsetValue. Instance hands out one shared object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter that checks if a collection is empty. Returns a bool indicating if it is empty or not.
    /// </summary>
    public sealed class EmptyCollectionToBoolConverter : IValueConverter
    {
        public EmptyCollectionToBoolConverter() { }
        /// <summary>
        /// Holds no per-call state, so this single object can serve every binding.
        /// </summary>
        static readonly EmptyCollectionToBoolConverter activeSession = new EmptyCollectionToBoolConverter();

        public static EmptyCollectionToBoolConverter Instance
        {
            get { return activeSession; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EmptyCollectionToBoolConverter.Convert: value must be non-null");
                // UnsetValue makes the WPF binding treat the conversion as failed rather than
                // using a value.
                return DependencyProperty.UnsetValue;
            }
            // Only collections implementing ICollection or ICollection<object> are recognized; any
            // other type does not match and is logged as unsupported.
            if(value is System.Collections.ICollection)
            {                
                return (value as System.Collections.ICollection).Count == 0;
            }
            else if(value is ICollection<object>)
            {
                // Reached only for types lacking non-generic ICollection; a HashSet<string>
                // matches neither test, because ICollection<string> is not ICollection<object>.
                return (value as ICollection<object>).Count == 0;
            }
            else
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EmptyCollectionToBoolConverter.Convert: Unsupported type");
                return DependencyProperty.UnsetValue;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EmptyCollectionToBoolConverter.ConvertBack: Unsupported");
            return DependencyProperty.UnsetValue;
        }
    }
}
