using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter for converting between a bool and visibility parameter.
    /// </summary>
    public sealed class BoolToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// The standard invisibility to use when we are not visible.
        /// </summary>
        public const Visibility DefaultInvisibility = Visibility.Hidden;

        /// <summary>
        /// Invisibility to use when we are not visible.
        /// </summary>
        private Visibility _invisible = DefaultInvisibility;

        /// <summary>
        /// a flag indicating whether the converter is read-only.
        /// </summary>
        private readonly bool _isReadOnly;

        /// <summary>
        /// Public initialisation method.
        /// </summary>
        public BoolToVisibleConverter()
        {
        }

        /// <summary>
        /// Initialisation method.
        /// </summary>
        private BoolToVisibleConverter(Visibility invisibility)
        {
            // Instances made here are shared through the static properties, so they are locked
            // against changes to Invisible.
            _invisible = invisibility;
            _isReadOnly = true;
        }

        /// <summary>
        /// Instance which using a Hidden visibility for invisible.
        /// </summary>
        public static BoolToVisibleConverter HiddenInstance { get; }
            = new BoolToVisibleConverter(Visibility.Hidden);

        /// <summary>
        /// Instance which using a Collapsed visibility for invisible.
        /// </summary>
        public static BoolToVisibleConverter CollapsedInstance { get; }
            = new BoolToVisibleConverter(Visibility.Collapsed);

        /// <summary>
        /// Invisibility to use when we are not visible.
        /// </summary>
        public Visibility Invisible
        {
            get => _invisible;
            set
            {
                // Visible is refused, because false would then show the element as well. The value
                // is checked before the read-only flag, so a shared instance given Visible traces
                // this reason.
                if (value == Visibility.Visible)
                {
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolToVisibleConverter: invalid Visibility value");
                    return;
                }
                // Changing a shared instance would affect every binding that uses it, so such a
                // set is traced and ignored.
                if (_isReadOnly)
                {
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolToVisibleConverter: Converter instance is read-only");
                    return;
                }

                _invisible = value;
            }
        }

        /// <summary>
        /// <c>true</c> if the converter instance is read only, otherwise <c>false</c>.
        /// </summary>
        public bool IsReadOnly => _isReadOnly;

        /// <summary>
        /// Convert from bool to Visibility.
        /// The method may be called during design-time.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool bValue)
            {
                // Only true gives Visible. False gives whichever of Hidden or Collapsed this
                // instance is set to.
                return bValue ? Visibility.Visible : _invisible;
            }

            // ignore trace events if called from Visual Studio
            if (!ProcessUtil.IsInDesignMode)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToVisibleConverter: Cannot convert non-bool value to Visibility. value is {value}");
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert back from Visibility to bool.
        /// The method may be called during design-time.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility vis)
            {
                // Hidden and Collapsed both map back to false, so a round trip does not keep which
                // of the two was used.
                return (vis == Visibility.Visible);
            }

            // ignore trace events if called from Visual Studio
            if (!ProcessUtil.IsInDesignMode)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToVisibleConverter: Cannot convert back non-Visibility value to bool. value is {value}");
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
