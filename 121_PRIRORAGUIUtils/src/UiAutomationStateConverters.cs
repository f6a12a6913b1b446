using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.Severity;
using static GUIUtils.ConverterTrace;
using DisplayDynamics = PRIRORA.DisplayUtils.DynamicAutomation;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Shared parameter checks for the brush and text converters.
    /// </summary>
    public abstract class UiAutomationStateConverter
    {
        #region static

        /// <summary>
        /// True only in Ready or Safe when the parameter is exactly "ShowReadyAndSafeAsOff".
        /// Callers then show the state as OffOrNA.
        /// </summary>
        protected static bool ShowReadyAndSafeAsOffAndInReadyOrSafe(object parameter, DisplayDynamics.UiAutomationState state)
        {
            return (state == DisplayDynamics.UiAutomationState.ReadyToWrite
                || state == DisplayDynamics.UiAutomationState.Safe)
                && StringParameterExists(parameter, "ShowReadyAndSafeAsOff");
        }

        /// <summary>
        /// BroadcastRequest is grouped with Protect, so both are blanked together.
        /// </summary>
        protected static bool ShowProtectAsOffAndInProtect(object parameter, DisplayDynamics.UiAutomationState state)
        {
            return (state == DisplayDynamics.UiAutomationState.Protect
                || state == DisplayDynamics.UiAutomationState.ProtectWithBlockedWrites)
                && StringParameterExists(parameter, "ShowProtectAsOff");
        }

        /// <summary>
        /// Compares the whole string, ignoring case. A parameter that names both options matches
        /// neither, so a binding can use only one option. Null or non-string parameters give false.
        /// </summary>
        protected static bool StringParameterExists(object param, string stringParamName)
        {
            var str = param as string;
            return !string.IsNullOrWhiteSpace(str) &&
                      string.Equals(str, stringParamName, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }

    /// <summary>
    /// This class implements an IValueConverter class that is used in a WPF UI
    /// to convert between automation state data types and various different
    /// types of user interface brushes for UIs that specify their colours
    /// using brushes rather than a colour field.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This object does not need to be disposed.")]
    public class UiAutomationStateToBrushConverter : UiAutomationStateConverter, IValueConverter
    {
        #region Private members

        /// <summary>
        /// Resource lookup failures in the static constructor are traced here; conversion failures
        /// go to Logger.
        /// </summary>
        private static SeverityTraceSource resourceLogger = new SeverityTraceSource("UiAutomationStateToBrushConverter");

        /// <summary>
        /// Selects which brush table an instance reads. SolidColour is built from the BgndFill
        /// gradient, so both have the same states.
        /// </summary>
        private enum BrushType
        {
            BgndFill,
            TextFgnd,
            SolidColour
        }

        /// <summary>
        /// Filled once by the static constructor. There is an outer entry for every BrushType, but
        /// inner entries exist only for resources that were found.
        /// </summary>
        private static readonly Dictionary<BrushType, Dictionary<DisplayDynamics.UiAutomationState, Brush>> brushes =
            new Dictionary<BrushType, Dictionary<DisplayDynamics.UiAutomationState, Brush>>();

        /// <summary>
        /// Fill resources must be LinearGradientBrush. A brush of any other type is logged as not
        /// found.
        /// </summary>
        private static readonly Dictionary<DisplayDynamics.UiAutomationState, string> fillBrushKeys =
            new Dictionary<DisplayDynamics.UiAutomationState, string>
        {
            { DisplayDynamics.UiAutomationState.Off,                BroadcastFills.TransparentKey },
            { DisplayDynamics.UiAutomationState.ReadyToWrite,       BroadcastFills.GrassGreenKey },
            { DisplayDynamics.UiAutomationState.InWrite,            BroadcastFills.RedKey },
            { DisplayDynamics.UiAutomationState.Protect,            BroadcastFills.PurpleKey },
            { DisplayDynamics.UiAutomationState.ProtectWithBlockedWrites, BroadcastFills.OrangeKey },
            { DisplayDynamics.UiAutomationState.Safe,               BroadcastFills.BlueKey },
        };

        /// <summary>
        /// All active states share one text brush; only OffOrNA uses the standard foreground.
        /// </summary>
        private static readonly Dictionary<DisplayDynamics.UiAutomationState, string> textBrushKeys =
            new Dictionary<DisplayDynamics.UiAutomationState, string>
        {
            { DisplayDynamics.UiAutomationState.Off,                "StandardForegroundTextBrush" },
            { DisplayDynamics.UiAutomationState.ReadyToWrite,       "SolidBrush.MediumDarkGrey" },
            { DisplayDynamics.UiAutomationState.InWrite,            "SolidBrush.MediumDarkGrey" },
            { DisplayDynamics.UiAutomationState.Protect,            "SolidBrush.MediumDarkGrey" },
            { DisplayDynamics.UiAutomationState.ProtectWithBlockedWrites, "SolidBrush.MediumDarkGrey" },
            { DisplayDynamics.UiAutomationState.Safe,               "SolidBrush.MediumDarkGrey" },
        };
        /// <summary>
        /// Set once per instance; it picks the inner table that Convert reads.
        /// </summary>
        private readonly BrushType myType;

        #endregion

        #region Construction and initialisation

        // Set up convert objects to provide a singleton for each type.

        private static readonly UiAutomationStateToBrushConverter labelEnabledInstance =
            new UiAutomationStateToBrushConverter(BrushType.TextFgnd);
        private static readonly UiAutomationStateToBrushConverter fillInstance =
            new UiAutomationStateToBrushConverter(BrushType.BgndFill);
        private static readonly UiAutomationStateToBrushConverter solidColourInstance =
            new UiAutomationStateToBrushConverter(BrushType.SolidColour);

        /// <summary>
        /// Reads Application.Current resources, so this class must first be used after the
        /// application and its resources exist. The tables are never rebuilt, so a resource missing
        /// at that moment stays missing for the life of the process.
        /// </summary>
        static UiAutomationStateToBrushConverter()
        {
            // Load the available brushes into our list.

            foreach (BrushType brushType in Enum.GetValues(typeof(BrushType)))
            {
                brushes.Add(brushType, new Dictionary<DisplayDynamics.UiAutomationState, Brush>());
            }

            foreach (var kvp in fillBrushKeys)
            {
                var brush = Application.Current.TryFindResource(kvp.Value) as LinearGradientBrush;
                if (brush != null)
                {
                    brushes[BrushType.BgndFill].Add(kvp.Key, brush);
                    // The solid brush is derived from the gradient, so a missing fill resource
                    // leaves both tables without that state.
                    brushes[BrushType.SolidColour].Add(kvp.Key, BroadcastFills.ToSolidColourBrush(brush));
                }
                else
                {
                    resourceLogger.TraceEvent(TraceEventType.Error, 0, "Cannot find Fill Brush resource " + kvp.Value);
                }
            }

            foreach (var kvp in textBrushKeys)
            {
                var brush = Application.Current.TryFindResource(kvp.Value) as Brush;
                if (brush != null)
                {
                    brushes[BrushType.TextFgnd].Add(kvp.Key, brush);
                }
                else
                {
                    resourceLogger.TraceEvent(TraceEventType.Error, 0, "Cannot find Brush resource " + kvp.Value);
                }
            }
        }

        /// <summary>
        /// Private, so only the three static instances exist.
        /// </summary>
        private UiAutomationStateToBrushConverter(BrushType brushType)
        {
            myType = brushType;
        }

        /// <summary>
        /// Get the singleton instance of this class (for the text).
        /// </summary>
        public static UiAutomationStateToBrushConverter FgndLabelInstance
        {
            get
            {
                return labelEnabledInstance;
            }
        }

        /// <summary>
        /// Get the singleton instance of this class (for the interior fill brush).
        /// </summary>
        public static UiAutomationStateToBrushConverter BgndFillInstance
        {
            get
            {
                return fillInstance;
            }
        }

        /// <summary>
        /// Get the singleton instance of this class (for the interior solid colour brush).
        /// </summary>
        public static UiAutomationStateToBrushConverter SolidColourInstance
        {
            get
            {
                return solidColourInstance;
            }
        }

        #endregion

        #region Value converter methods

        /// <summary>
        /// Convert dynamic state enum to brush for display in the UI.
        /// </summary>
        /// <param name="value">A enum that is a byte value as defined by DisplayDynamics.UiAutomationState.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">An optional parameter; must be "ShowReadyAndSafeAsOff" or "ShowProtectAsOff" otherwise ignored.</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>
        /// The corresponding brush resource for the UiAutomationState. Off/NA is [empty] or [Transparent];
        /// PreWarn is Red; Protect is Purple and Broadcast Request is Orange unless parameter="ShowProtectAsOff";
        /// Ready is GrassGreen and Safe is Blue unless parameter="ShowReadyAndSafeAsOff".
        /// </returns>
        /// <remarks>
        /// parameter is an optional parameter; Required for Attended Zones in the Safe and Protect AutomationStates;
        /// Used to keep the displayed state to Blank in the Safe and Protect AutomationStates.
        /// </remarks>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DisplayDynamics.UiAutomationState)
            {
                var state = (DisplayDynamics.UiAutomationState)value;

                // Show Protect and Broadcast Request as off when requested.
                if (ShowProtectAsOffAndInProtect(parameter, state))
                {
                    // The Protect check runs first and can only produce OffOrNA, which the
                    // Ready/Safe check below never matches. Both checks need different exact
                    // parameter names, so at most one applies.
                    state = DisplayDynamics.UiAutomationState.Off;
                }

                // Show Ready and Safe as off when requested.
                if (ShowReadyAndSafeAsOffAndInReadyOrSafe(parameter, state))
                {
                    state = DisplayDynamics.UiAutomationState.Off;
                }

                // A state that has no entry, because its resource was missing or the state is
                // unlisted, is logged and returned as UnsetValue.
                if (brushes[myType].TryGetValue(state, out var result))
                {
                    return result;
                }

                Source.TraceEvent(TraceEventType.Error, 0,
                    $"UiAutomationStateToBrushConverter: cannot find brush for value {state} in {myType} converter.");
                return DependencyProperty.UnsetValue;
            }
            else
            {
                Source.TraceEvent(TraceEventType.Error, 0, "UiAutomationStateToBrushConverter: Cannot convert this input value to a brush.");
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// It is illegal to use this converter to convert a brush back to a state!
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Source.TraceEvent(TraceEventType.Error, 0, "UiAutomationStateToBrushConverter: Cannot convert back.");
            return null;
        }

        /// <summary>
        /// Helper function to let us do the conversion from some other place in the code.
        /// </summary>
        /// <param name="state">The AutomationState value.</param>
        /// <param name="param">An In parameter, which can be null.
        /// Optional parameter; either ShowReadyAndSafeAsOff or ShowProtectAsOff will make this treat the off state properly for zones.
        /// </param>
        /// <returns>The converted brush value as an object.</returns>
        public static Brush ConvertToSolidColour(DisplayDynamics.UiAutomationState state, string param = null)
        {
            // The "as" cast turns an UnsetValue result into null, so callers get null when no
            // brush exists.
            return SolidColourInstance.Convert(state, typeof(object), param, CultureInfo.CurrentCulture) as Brush;
        }
        #endregion
    } // end of class UiAutomationStateToBrushConverter


    /// <summary>
    /// This class implements an IValueConverter class that is used in a WPF UI
    /// to convert automation state data types to symbol text strings.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This object does not need to be disposed.")]
    public class UiAutomationStateToTextConverter : UiAutomationStateConverter, IValueConverter
    {
        /// <summary>
        /// Text characters that are drawn using a special symbol font.
        /// </summary>
        private const string ReadySymbol = "A";
        /// <summary>
        /// The letters are drawn as glyphs by the symbol font, so changing one changes the symbol
        /// shown.
        /// </summary>
        private const string ProtectSymbol = "P";
        private const string SafeSymbol = "S";

        #region Construction and initialisation

        /// <summary>
        /// Constructor for this converter.
        /// </summary>
        public UiAutomationStateToTextConverter()
        {
        }

        // Set up convert objects to provide a singleton.
        private static readonly UiAutomationStateToTextConverter instance =
            new UiAutomationStateToTextConverter();

        /// <summary>
        /// Get the singleton instance of this class.
        /// </summary>
        public static UiAutomationStateToTextConverter Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        #region Value converter methods

        /// <summary>
        /// Convert the data to a destination value for display in a UI.
        /// </summary>
        /// <param name="value">A enum that is a byte value as defined by DisplayDynamics.UiAutomationState.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter"> An optional parameter; ShowProtectAsOff will make this treat the off state properly for zones.</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>
        /// The corresponding graphical text string for the state.
        /// Ready and PreWarn are "A"; Protect and Broadcast Request are "P";
        /// Safe is "S"; Off/NA is an empty string.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DisplayDynamics.UiAutomationState)
            {
                var state = (DisplayDynamics.UiAutomationState)value;

                // Show Protect and Broadcast Request as off when requested.
                if (ShowProtectAsOffAndInProtect(parameter, state))
                {
                    // Only ShowProtectAsOff applies here; ShowReadyAndSafeAsOff has no effect on
                    // the text.
                    state = DisplayDynamics.UiAutomationState.Off;
                }

                switch (state)
                {
                    case DisplayDynamics.UiAutomationState.Off:
                        return "";
                    case DisplayDynamics.UiAutomationState.ReadyToWrite:
                        return ReadySymbol;
                    // PreWarn shares Ready's symbol, so only the brush tells the two states apart.
                    case DisplayDynamics.UiAutomationState.InWrite:
                        return ReadySymbol;
                    case DisplayDynamics.UiAutomationState.Protect:
                    case DisplayDynamics.UiAutomationState.ProtectWithBlockedWrites:
                        return ProtectSymbol;
                    case DisplayDynamics.UiAutomationState.Safe:
                        return SafeSymbol;
                    default:
                        Source.TraceEvent(TraceEventType.Error, 0, $"UiAutomationStateToTextConverter: cannot find text for value {state}.");
                        // "?" marks a state value that has no symbol, so the gap is visible rather
                        // than blank.
                        return "?";
                }
            }
            else
            {
                Source.TraceEvent(TraceEventType.Error, 0, "UiAutomationStateToTextConverter: Cannot convert this input value to a text string.");
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// It is illegal to use this converter to convert a text string or brush back to a state!
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Source.TraceEvent(TraceEventType.Error, 0, "UiAutomationStateToTextConverter: Cannot convert back.");
            return null;
        }

        /// <summary>
        /// Helper function to let us do the conversion from some other place in the code.
        /// </summary>
        /// <param name="state">The AutomationState value.</param>
        /// <param name="param">An In parameter, which can be null.
        /// Optional parameter; Required for Attended Zones in the Protect AutomationStates;
        /// Used to keep the displayed state to Blank in the Protect AutomationStates.
        /// </param>
        /// <returns>The converted text string as an object.</returns>
        public static string ConvertToText(DisplayDynamics.UiAutomationState state, string param = null)
        {
            // The argument is always a state, so the result is a string, and an empty string for
            // OffOrNA.
            return Instance.Convert(state, typeof(object), param, CultureInfo.CurrentCulture) as string;
        }
        #endregion
    } // end of class UiAutomationStateToTextConverter
} // end of namespace PRIRORA.GUIUtils
