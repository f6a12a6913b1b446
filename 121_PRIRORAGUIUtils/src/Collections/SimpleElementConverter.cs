using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GUIUtils.Collections
{
    /// <summary>
    /// A value converter that simply supplies the value of an element of the incoming collection at the index supplied as a ConverterParameter (converter parameter).
    /// </summary>
    public sealed class SimpleBoolElementAtIndexConverter : ElementAtIndexConverter<bool>
    {
        /// <summary>
        /// The bool default of false is returned for an out-of-range index.
        /// </summary>
        public static SimpleBoolElementAtIndexConverter Instance { get; } = new SimpleBoolElementAtIndexConverter();
    }

    public sealed class SimpleStringElementAtIndexConverter : ElementAtIndexConverter<string>
    {
        public static SimpleStringElementAtIndexConverter Instance { get; } = new SimpleStringElementAtIndexConverter();

        /// <summary>
        /// The text shows empty instead of null when the index is missing.
        /// </summary>
        protected override string DefaultValue()
        {
            return "";
        }
    }

    /// <summary>
    /// A value converter that simply supplies the value of an element of the incoming collection at the index supplied as a ConverterParameter (converter parameter).
    /// </summary>
    public sealed class DefaultElementAtIndexConverter : ElementAtIndexConverter<object>
    {
        private static readonly DefaultElementAtIndexConverter _instance = new DefaultElementAtIndexConverter();

        public static DefaultElementAtIndexConverter Instance => _instance;
    }

    /// <summary>
    /// A value converter that simply supplies the value of an element of the incoming collection at the index supplied as a ConverterParameter (converter parameter).
    /// </summary>
    /// <typeparam name="TValueType">The collection element type.</typeparam>
    public abstract class ElementAtIndexConverter<TValueType> : ElementAtIndexConverter<TValueType, TValueType>
    {
        protected ElementAtIndexConverter()
        {
        }

        /// <summary>
        /// Sealed, so single-type converters always pass the element through unchanged.
        /// </summary>
        protected sealed override TValueType ConvertValue(TValueType value)
        {
            return value;
        }
    }

    /// <summary>
    /// A value converter that simply supplies the value of an element of the incoming collection at the index supplied as a ConverterParameter (converter parameter).
    /// </summary>
    /// <typeparam name="TElementValueType">The collection element type.</typeparam>
    /// <typeparam name="TReturnValue">The converter result type.</typeparam>
    public abstract class ElementAtIndexConverter<TElementValueType, TReturnValue> : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Subclasses must implement this method to produce the desired mapping from element type to return type.
        /// </summary>
        /// <param name="value">The element to convert</param>
        /// <returns></returns>
        protected abstract TReturnValue ConvertValue(TElementValueType value);

        protected ElementAtIndexConverter()
        {
        }

        /// <summary>
        /// Override to give a display value for out-of-range indexes; the base returns null or
        /// zero.
        /// </summary>
        protected virtual TReturnValue DefaultValue()
        { 
            return default(TReturnValue);
        }

        /// <summary>
        /// Subclasses choose which element type they accept; the value must implement IEnumerable
        /// of exactly that type, except where variance allows it for reference types.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            IEnumerable<TElementValueType> values = value as IEnumerable<TElementValueType>;
            if (values == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"{GetType().Name}: conversion requires an enumerable value argument");
                return DependencyProperty.UnsetValue;
            }

            // The index comes either from a string parameter such as ConverterParameter="2" in
            // XAML, or from a boxed short. An int parameter fails.
            short index;
            string parameterAsString = (parameter as string);

            if (parameterAsString != null && short.TryParse(parameterAsString, out index))
            {
                // fall through
            }
            else if (parameter is short)
            {
                index = (short) parameter;
            }
            else
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"{GetType().Name}: {nameof(Int16)} must be specified in parameter");
                return DependencyProperty.UnsetValue;
            }

            // The whole enumerable is copied each time so it can be indexed; a lazy sequence is
            // enumerated once per conversion.
            List<TElementValueType> enumerableAsList = values.ToList();

            // An out-of-range index, including on an empty collection, gives the subclass default
            // and is not logged. For example, index 3 on a 3-element list gives DefaultValue.
            if (index < 0 || index >= enumerableAsList.Count)
                return DefaultValue();

            return ConvertValue(enumerableAsList[index]);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"{nameof(ElementAtIndexConverter<TElementValueType, TReturnValue>)}: convert-back is not supported");
            return DependencyProperty.UnsetValue;
        }
    }
}
