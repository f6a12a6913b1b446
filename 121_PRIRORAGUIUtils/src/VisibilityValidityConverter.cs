/*
 * Maps a Visibility to an InputValidity or OutputValidity in Convert, and maps either validity
 * back to a Visibility in ConvertBack. Each instance fixes two settings when it is built: whether
 * the mapping is flipped, and which Visibility stands for invalid or unknown when converting back.
 * Convert only asks whether the value is Visible, so Hidden and Collapsed both read as invalid. It
 * passes any non-Visibility value to ConvertBack, so one instance works in either direction.
 * Unsupported values and target types are logged as errors and give UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows;
using System.Globalization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts between <see cref="Visibility"/> values and <see cref="InputValidity"/> or <see cref="OutputValidity"/> values.
    /// </summary>
    /// <remarks>
    /// <para><see cref="Visibility.Visible"/> maps to Valid; otherwise Invalid.</para>
    /// <para>Four singletons are provided: <see cref="Instance"/>, <see cref="HiddenInstance"/>, <see cref="NegateInstance"/> and <see cref="NegateHiddenInstance"/>.</para>
    /// <para><see cref="NegateInstance"/> maps <see cref="Visibility.Visible"/> to Invalid.
    /// This might be useful when there is a non-negated element that needs to be hidden based on validity of something.</para>
    /// </remarks>
    public sealed class VisibilityValidityConverter : IValueConverter
    {
        /// <summary>
        /// Used only when converting to Visibility. Convert ignores it.
        /// </summary>
        private readonly Visibility invalidOrUnknownVisibility;

        private readonly bool negate;
        #region Singleton
        /// <summary>
        /// The default arguments give the same settings as Instance. The four static instances
        /// cover every pairing of Collapsed or Hidden with negated or not negated.
        /// </summary>
        public VisibilityValidityConverter(Visibility invalidOrUnknownVisibility = Visibility.Collapsed, bool negate = false)
        {
            this.negate = negate;
            this.invalidOrUnknownVisibility = invalidOrUnknownVisibility;
        }

        /// <summary>
        /// Built once when the type is initialized. The fields are readonly, so each shared
        /// instance keeps its settings for the life of the program.
        /// </summary>
        private static readonly VisibilityValidityConverter s_instance = new VisibilityValidityConverter(Visibility.Collapsed, false);

        private static readonly VisibilityValidityConverter s_hiddenInstance = new VisibilityValidityConverter(Visibility.Hidden, false);

        private static readonly VisibilityValidityConverter s_negateInstance = new VisibilityValidityConverter(Visibility.Collapsed, true);

        private static readonly VisibilityValidityConverter s_negateHiddenInstance = new VisibilityValidityConverter(Visibility.Hidden, true);


        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static VisibilityValidityConverter Instance { get { return s_instance; } }

        public static VisibilityValidityConverter HiddenInstance { get { return s_hiddenInstance; } }

        public static VisibilityValidityConverter NegateInstance { get { return s_negateInstance; } }

        public static VisibilityValidityConverter NegateHiddenInstance { get { return s_negateHiddenInstance; } }
        #endregion

        private bool Negate => negate;

       #region IValueConverter impl
        /// <summary>
        /// Convert.
        /// </summary>
        /// <param name="targetType"><see cref="InputValidity"/> or <see cref="OutputValidity"/></param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "VisibilityValidityConverter.Convert: value must be non-null");
                return DependencyProperty.UnsetValue;
            }

            if (value is Visibility)
            {
                var visibility = (Visibility)value;

                // Only Visible survives a round trip unchanged. With HiddenInstance, Collapsed
                // becomes invalid, and invalid converts back to Hidden.
                var valid = visibility == Visibility.Visible;

                // With negation, Visible reads as invalid and any other visibility reads as valid.
                if (Negate)
                    valid = !valid;

                // Only the exact enum types match, so any other targetType is rejected, including
                // a nullable validity.
                if (targetType == typeof(InputValidity))
                {
                    return valid ? InputValidity.InputValid : InputValidity.InputInvalid;
                }
                else if (targetType == typeof(OutputValidity))
                {
                    return valid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;
                }
                else
                {
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "VisibilityValidityConverter.Convert: Unsupported target type");
                    return DependencyProperty.UnsetValue;
                }
            }

            // two way binding.
            return ConvertBack(value, targetType, parameter, culture);
        }


        /// <summary>
        /// Convert back.
        /// </summary>
        /// <param name="value"><see cref="InputValidity"/> or <see cref="OutputValidity"/></param>
        /// <param name="targetType"><see cref="Visibility"/></param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reached both from the binding and from Convert, and in both cases the target type
            // must be Visibility.
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "VisibilityValidityConverter.ConvertBack: value must be non-null");
                return DependencyProperty.UnsetValue;
            }
            else if (targetType != typeof(Visibility))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "VisibilityValidityConverter.ConvertBack: Unsupported target type");
                return DependencyProperty.UnsetValue;
            }
            else if (value is InputValidity)
            {
                var validity = (InputValidity)value;

                // Unknown is grouped with invalid. For example, HiddenInstance maps
                // InputValidUnknown to Hidden, NegateInstance maps InputInvalid to Visible, and
                // NegateHiddenInstance maps InputValid to Hidden.
                if (validity == InputValidity.InputInvalid || validity == InputValidity.InputValidUnknown)
                    return Negate ? Visibility.Visible : invalidOrUnknownVisibility;
                else if (validity == InputValidity.InputValid)
                    return Negate ? invalidOrUnknownVisibility : Visibility.Visible;
            }

            else if (value is OutputValidity)
            {
                var validity = (OutputValidity)value;
                // The same mapping as for InputValidity, applied to the output values.
                if (validity == OutputValidity.OutputInvalid || validity == OutputValidity.OutputValidUnknown)
                    return Negate ? Visibility.Visible : invalidOrUnknownVisibility;
                else if (validity == OutputValidity.OutputValid)
                    return Negate ? invalidOrUnknownVisibility : Visibility.Visible;
            }

            // Reached for a value of any other type, and for any validity value other than the
            // three handled above.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "VisibilityValidityConverter.ConvertBack: Cannot convert back value");
            return DependencyProperty.UnsetValue;
        }
       #endregion
    }
}
