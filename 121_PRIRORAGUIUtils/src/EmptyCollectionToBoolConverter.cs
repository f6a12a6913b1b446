/*
 * Base for converters that return true when a value typed as IEnumerable of the element type has
 * no elements; the sealed subclasses fix that type to bool, int or object and each exposes a
 * shared instance. Only the forward direction works: ConvertBack traces an error and returns
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Abstract class converts empty collection to bool.
    /// The it returns true when collection has no elements inside.
    /// </summary>
    public abstract class EmptyCollectionToBoolConverter<TElementValueType> : IValueConverter
    {
        /// <summary>
        /// Ctor, only for derived classes.
        /// </summary>
        protected EmptyCollectionToBoolConverter()
        {
        }

        #region IValueConverter

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null is an error here, not an empty collection, so the binding gets UnsetValue
            // rather than true.
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EmptyCollectionToBoolConverter.Convert: value must be non-null");
                return DependencyProperty.UnsetValue;
            }

            // For the object subclass covariance lets any collection of reference types match,
            // while a List<int> matches only the int subclass, because covariance does not cover
            // value types.
            if (value is IEnumerable<TElementValueType> collection)
            {
                // Any enumerates at most one element, so the answer needs no full pass over the
                // collection.
                return !collection.Any();
            }

            // Reached for a collection whose element type does not match, e.g. a string, which is
            // an IEnumerable<char>.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EmptyCollectionToBoolConverter.Convert: Unsupported type");
            return DependencyProperty.UnsetValue;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EmptyCollectionToBoolConverter.ConvertBack: Unsupported");
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
