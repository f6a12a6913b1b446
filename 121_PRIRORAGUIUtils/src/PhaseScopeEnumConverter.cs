using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

using System.Globalization;

using PRIRORA.NetworkTypes;

using GUIUtils;

namespace PRIRORA.GUIUtils
{

    /// <summary>
    /// A utility to provide display labels for the parameter values.
    /// </summary>
    public sealed class PhaseScopeEnumConverter : IValueConverter
    {
        #region Static interface

        /// <summary>
        /// A static instance for convenient use in resources.
        ///
        /// Works well for converting the enums to their display labels.
        /// </summary>
        private static readonly PhaseScopeEnumConverter s_instance
                = new PhaseScopeEnumConverter();

        /// <summary>
        /// One shared instance serves all bindings; the converter holds no state, so sharing it
        /// across bindings is harmless.
        /// </summary>
        public static PhaseScopeEnumConverter Instance
        {
            get { return s_instance; }
        }

        #endregion Static interface

        #region IValueConverter implementation

        /// <summary>
        /// Provide the display labels to bind to the menu items.
        ///
        /// Emits an error trace if none is found, and then provides
        /// "UnsetValue" to the caller.
        /// </summary>
        /// <param name="value">
        /// An object of one of the Phase Scope parameter enums.
        /// </param>
        /// <param name="targetType">
        /// Unsupported, should be string, but irrelevant.
        /// </param>
        /// <param name="parameter">
        /// Unsupported, flags are not used.
        /// </param>
        /// <param name="culture">
        /// Unsupported.
        /// </param>
        /// <returns>
        /// The parameter's full display name or
        /// "UnsetValue" if the type is not recognized or the value has
        /// no display name.
        /// </returns>
        public Object Convert(
                object value, Type targetType, object parameter,
                CultureInfo culture)
        {
            // Each enum type is matched separately because FullDisplayName is overloaded per type;
            // a boxed enum of another type, or null, falls through to the error trace.
            if (value is PhaseScopePeakHoldTime)
            {
                string displayName
                    = PhaseScopeParameterNameHelpers.FullDisplayName(
                        (PhaseScopePeakHoldTime)value);
                // An empty label counts as no label, so the value falls through to the error trace
                // rather than showing a blank item.
                if (string.Empty != displayName)
                    return displayName;
            }
            else if (value is PhaseScopeLeqIntegration)
            {
                string displayName
                    = PhaseScopeParameterNameHelpers.FullDisplayName(
                        (PhaseScopeLeqIntegration)value);
                if (string.Empty != displayName)
                    return displayName;
            }
            else if (value is PhaseScopeMeterType)
            {
                string displayName
                    = PhaseScopeParameterNameHelpers.FullDisplayName(
                        (PhaseScopeMeterType)value);
                if (string.Empty != displayName)
                    return displayName;
            }

            // Reached for any unrecognized type and for any recognized value whose label is empty,
            // so one message covers both cases.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(
                TraceEventType.Error,
                0,
                "PhaseScopeEnumConverter: " +
                    "Cannot convert value to a string");
            // UnsetValue tells the binding to use its fallback value instead of displaying null or
            // an empty string.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Provides an error, if called.
        /// </summary>
        /// <param name="value">
        /// Ignored.
        /// </param>
        /// <param name="targetType">
        /// Ignored, should be an enum type.
        /// </param>
        /// <param name="parameter">
        /// Ignored, presumably <see langword="null" />.
        /// </param>
        /// <param name="culture">
        /// Ignored.
        /// </param>
        /// <returns>
        /// "UnsetValue", by convention, whenever there is a failure to
        /// match to an enum.
        /// </returns>
        public Object ConvertBack(
                object value, Type targetType, object parameter,
                CultureInfo culture)
        {
            // Labels are never mapped back to settings, so a two-way binding through this
            // converter logs an error each time the target changes.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(
                TraceEventType.Error,
                0,
                "PhaseScopeEnumConverter: Cannot convert value back to an enum");
            // Returning UnsetValue leaves the source property unchanged rather than writing an
            // invalid enum value.
            return DependencyProperty.UnsetValue;
        }

        #endregion IValueConverter implementation
    }
}
