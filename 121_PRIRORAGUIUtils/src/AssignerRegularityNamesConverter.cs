using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;


namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Value Converter for <see cref="AssignerRegularity"/> from and to a display name.
    /// </summary>
    public sealed class AssignerRegularityNamesConverter : IValueConverter
    {
        /// <summary>
        /// a flag that sets the type of output names
        /// </summary>
        private readonly bool  m_preferShorterName;
        /// <summary>
        /// Two shared instances, one per name style, so XAML can reference either without creating
        /// converters.
        /// </summary>
        private static readonly AssignerRegularityNamesConverter s_instance            = new AssignerRegularityNamesConverter();
        private static readonly AssignerRegularityNamesConverter s_shorterNameInstance = new AssignerRegularityNamesConverter(true);

        public AssignerRegularityNamesConverter(bool preferShorterName = false)
        {
            m_preferShorterName = preferShorterName;
        }

        /// <summary>
        /// get the static full name converter instance
        /// </summary>
        public static AssignerRegularityNamesConverter Instance { get; } = s_instance;

        /// <summary>
        /// get the static short name converter instance
        /// </summary>
        public static AssignerRegularityNamesConverter ShorterNameInstance { get; } = s_shorterNameInstance;


        /// <summary>
        /// Converts a <see cref="AssignerRegularity"/> value via it's name into a string.
        /// </summary>
        /// <param name="value">The AssignerRegularity value.</param>
        /// <param name="targetType">unused</param>
        /// <param name="parameter">Converter parameter: unused</param>
        /// <param name="culture">Converter parameter: unused</param>
        /// <returns>A string with the display name of the <see cref="AssignerRegularity" /></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives an empty string rather than UnsetValue, so an unset regularity shows a
            // blank label.
            if (value == null)
            {
                return "";
            }

            // Exact type check; a boxed underlying integer is not accepted even if it holds a
            // valid enum value.
            if (value.GetType() != typeof(AssignerRegularity))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "AssignerRegularityNamesConverter.Convert: Unexpected value type");
                return DependencyProperty.UnsetValue;
            }
            AssignerRegularity aSvalue= (AssignerRegularity)value;

            // The flag is fixed at construction, so one instance always produces the same name
            // style.
            return (m_preferShorterName)
                ? AssignerRegularityNamesHelper.ShorterFullDisplayName(aSvalue)
                : AssignerRegularityNamesHelper.FullDisplayName(aSvalue);
        }


        /// <summary>
        /// Converts a string to the matching <see cref="AssignerRegularity"/>. The string has to be a valid string.
        /// </summary>
        /// <param name="value">The display string of AssignerRegularity.</param>
        /// <param name="targetType">unused</param>
        /// <param name="parameter">Converter parameter: unused</param>
        /// <param name="culture">Converter parameter: unused</param>
        /// <returns>The <see cref="AssignerRegularity" /> matching the display name</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null goes back as an empty string, not an AssignerRegularity, so a target of that
            // type gets a string.
            if (value == null)
            {
                return "";
            }

            if (value.GetType() != typeof(string))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "AssignerRegularityNamesConverter.ConvertBack: Unexpected value type");
                return DependencyProperty.UnsetValue;
            }

            // What happens for a string that matches no display name is decided by GetRegularity.
            return AssignerRegularityNamesHelper.GetRegularity((string) value);
        }
    }
}
