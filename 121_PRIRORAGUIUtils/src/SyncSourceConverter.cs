using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// This class implements an IValueConverter class that is used in a WPF UI to convert
    /// between a SyncSource type and a string as displayed in the UI.
    /// We set this up as a singleton, since we have multiple XAML resources using it.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This object does not need to be disposed.")]
    public sealed class SyncSourceConverter : IValueConverter
    {
        /// <summary>
        /// Created once, when the class is first used. The constructor is still public, but the
        /// XAML resources share this one instance.
        /// </summary>
        private static readonly SyncSourceConverter theInstance = new SyncSourceConverter();

        /// <summary>
        /// Constructor for the default converter of SyncSource to string.
        /// </summary>
        public SyncSourceConverter()
        {
        }

        /// <summary>
        /// The singleton instance of this class is all that external code should use.
        /// </summary>
        public static SyncSourceConverter Instance
        {
            get { return theInstance; }
        }

        /// <summary>
        /// Convert the data to a destination value for display in a UI.
        /// </summary>
        /// <param name="value">The SyncSource value to convert.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">Any parameter passed in. This is not used.</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>string that represents the input SyncSource type in a form suitable for display in a UI.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			if (value is SyncSource)
			{
				// An empty display string counts as a failure: it is logged and returned as
				// UnsetValue, just like a value that is not a SyncSource.
				var resultString = SyncSourceHelpers.ToDisplayString((SyncSource)value);
				if (resultString != string.Empty)
				{
					return resultString;
				}
			}
            Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SyncSourceConverter: Cannot convert value to a SyncSource string");
            // UnsetValue, not null, tells WPF that the conversion produced nothing, so the binding
            // uses its fallback instead.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert the UI input back to a value from which to set the data.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">Any parameter passed in. This is not used.</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>SyncSource type that corresponds to the user input.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// Null and non-string inputs fail the type test, so ToSyncSource only ever receives a
			// string.
			if (value is string && SyncSourceHelpers.ToSyncSource(value as string, out SyncSource syncSource))
			{
				return syncSource;
			}
            Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SyncSourceConverter: Cannot convert back value to a SyncSource");
            return DependencyProperty.UnsetValue;
        }
    } // end of class SyncSourceConverter
} // end of namespace PRIRORA.GUIUtils
