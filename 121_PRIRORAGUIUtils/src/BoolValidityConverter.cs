/*
 * Maps a bool to an InputValidity or OutputValidity value, picking the enum from the binding's
 * target type, and maps either validity enum back to a bool. Convert handles bool inputs itself
 * and hands every other non-null value to ConvertBack, so one converter serves a binding in either
 * direction. Each failure is traced to the shared converter trace source and answered with
 * DependencyProperty.UnsetValue, which makes the binding fall back to its default rather than
 * throw.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Holds no state, so the shared Instance and an instance created in XAML behave the same.
    /// </summary>
    public sealed class BoolValidityConverter : IValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public BoolValidityConverter()
        {
        }

        private static readonly BoolValidityConverter s_instance = new BoolValidityConverter();
        public static BoolValidityConverter Instance => s_instance;

        #region IValueConverter

        /// <summary>
        /// Convert from bool to validity.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value fits neither direction, so it is rejected before any type check.
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.Convert: value must be non-null");
                return DependencyProperty.UnsetValue;
            }

            if (value is bool)
            {
                // The target type, not the value, picks the enum: true bound to an InputValidity
                // property gives InputValid, bound to an OutputValidity property gives
                // OutputValid; a bool headed for any other type is an error.
                if (targetType == typeof(InputValidity))
                {
                    return (bool)value ? InputValidity.InputValid : InputValidity.InputInvalid;
                }
                else if (targetType == typeof(OutputValidity))
                {
                    return (bool)value ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;
                }

                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.Convert: Unsupported target type");
                return DependencyProperty.UnsetValue;
            }

            // A non-bool value, e.g. an InputValidity going into a bool property, is handed to
            // ConvertBack, which then checks the target type itself.
            return ConvertBack(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Convert back from validity to bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.ConvertBack: value must be non-null");
                return DependencyProperty.UnsetValue;
            }

            // Both bool and object targets are accepted, so a validity value can also feed an
            // untyped target.
            if (targetType != typeof(object) && targetType != typeof(bool))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.ConvertBack: Unsupported target type");
                return DependencyProperty.UnsetValue;
            }

            if (value is InputValidity iVal)
            {
                switch (iVal)
                {
                    // Unknown counts as not valid, so only InputValid maps to true.
                    case InputValidity.InputValidUnknown:
                        return false;
                    case InputValidity.InputInvalid:
                        return false;
                    case InputValidity.InputValid:
                        return true;
                    // Reached for a number cast to the enum that matches none of its named
                    // members.
                    default:
                        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.ConvertBack: value out of range");
                        return DependencyProperty.UnsetValue;
                }
            }
            else if (value is OutputValidity oVal)
            {
                switch (oVal)
                {
                    // Same rule as for input validity: only OutputValid gives true.
                    case OutputValidity.OutputValidUnknown:
                        return false;
                    case OutputValidity.OutputInvalid:
                        return false;
                    case OutputValidity.OutputValid:
                        return true;
                    default:
                        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.ConvertBack: value out of range");
                        return DependencyProperty.UnsetValue;
                }
            }

            // Any value that is neither validity enum ends here, e.g. a bool passed straight to
            // ConvertBack.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolValidityConverter.ConvertBack: Unsupported value type");
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
