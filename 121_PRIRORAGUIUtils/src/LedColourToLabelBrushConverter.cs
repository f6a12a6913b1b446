using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// The LedColourToLabelBrushConverter class provides conversion between core colours and WPF SolidColorBrush values encapsulated in a WPF SolidColorBrush resource.
    /// </summary>
    public sealed class LedColourToLabelBrushConverter : IValueConverter
    {
        /// <summary>
        /// Label text colour for each fill: dark grey (48, 48, 48) for light fills and near-white
        /// (254, 254, 254) for dark ones. Keep an entry here for every colour in the fill tables,
        /// or its label will fail to convert.
        /// </summary>
        private static readonly Dictionary<LedColourType, SolidColorBrush> s_brushesByLedColour = new Dictionary<LedColourType, SolidColorBrush>
        {
            { LedColourType.NotSet, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.White, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Red, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
            { LedColourType.Green, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Blue, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
            { LedColourType.Cyan, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Magenta, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
            { LedColourType.Yellow, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Orange, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Purple, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
            { LedColourType.LightGreen, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Pink, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.LightBlue, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
            { LedColourType.Black, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
        };
        #region Private Fields

        private static readonly LedColourToLabelBrushConverter s_instance = new LedColourToLabelBrushConverter();

        #endregion Private Fields

        #region Static Constructor

        /// <summary>
        /// Freezes the label brushes once, before the first use of the type.
        /// </summary>
        static LedColourToLabelBrushConverter()
        {
            AppResourceHelpers.FreezeResources(s_brushesByLedColour.Values);
        }

        #endregion Static Constructor

        #region Public Constructors

        /// <summary>
        /// Initialises a new instance of the LedColourToLabelBrushConverter class
        /// </summary>
        public LedColourToLabelBrushConverter()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets an instance of this type
        /// </summary>
        public static LedColourToLabelBrushConverter Instance
        {
            get { return s_instance; }
        }

        #endregion Public Properties

        #region IValueConverter Implementation

        /// <summary>
        /// Converts the specified value to the specified target type
        /// </summary>
        /// <param name="value">LedColour value to convert</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Culture to use when performing the conversion</param>
        /// <returns>SolidColorBrush object or DependencyProperty.UnsetValue</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a colour, or a colour with no entry, is logged and returns
            // UnsetValue. Unlike the glow converters, this includes an UnsetValue input.
            if(value is LedColourType && s_brushesByLedColour.TryGetValue((LedColourType)value, out SolidColorBrush b))
            {
                return b;
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"LedColourToLabelBrushConverter: Cannot convert value to a brush");
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">Not used</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>DependencyProperty.UnsetValue</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Labels cannot be mapped back; every call logs and returns UnsetValue.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"LedColourToLabelBrushConverter: Cannot convert back value to a LedColourType.");
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }

        #endregion IValueConverter Implementation

        #region Public Methods
        /// <summary>
        /// Converts the specified LedColourType to a SolidColorBrush Binding
        /// </summary>
        /// <param name="ledColour">LedColourType to convert to a SolidColorBrush</param>
        /// <returns>SolidColorBrush Binding to a brush</returns>
        public static Brush ConvertToLabelBrush(LedColourType ledColour)
        {
            // targetType and parameter are ignored by Convert, so the values passed here do not
            // matter.
            return (Brush)Instance.Convert(ledColour, typeof(object), null, CultureInfo.CurrentCulture);
        }

        #endregion Public Methods
    }
}
