using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.DisplayUtils.Routing;
using PRIRORA.NetworkTypes;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts PRIRORA.DisplayUtils.Routing.QueryResultFlags to a LedColourType or to a brush of that LED colour
   /// </summary>
   public sealed partial class QueryResultFlagsToLedColourTypeConverter : IValueConverter
   {
      #region private const string NameOfClass = "QueryResultFlagsToLedColourTypeConverter";

      /// <summary>
      /// This is the class name as a constant.
      /// </summary>
      private const string NameOfClass = "QueryResultFlagsToLedColourTypeConverter";

      #endregion


      #region properties

      /// <summary>
      /// Instance
      /// </summary>
      public static QueryResultFlagsToLedColourTypeConverter Instance { get; } = new();

      #endregion

      /// <summary>
      /// Converts a value of PRIRORA.DisplayUtils.QueryResultFlags to a LedColourType enum
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // A null value gives Off rather than an error.
         LedColourType easiestLedColour = LedColourType.Off;
         if(value == null)
         {
            easiestLedColour = LedColourType.Off;
         }
         else if(!(value is QueryResultFlags))
         {
            _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None,
                  "QueryResultFlagsToLedColourTypeConverter: Unsupported value type");
            return DependencyProperty.UnsetValue;
         }
         else
         {
            var validityCode = (QueryResultFlags)value;

            //determine the 'easiest' to comprehend validity code
            DetermineEasiestLedColour(validityCode, out easiestLedColour);
         }

         // The binding's target type chooses the result: the enum itself, or a brush of it. Any
         // other target, such as object, is an error.
         if(targetType == typeof(LedColourType))
            return easiestLedColour;
         if(targetType == typeof(Brush))
            return LedColourToFillBrushConverter.Instance.Convert(easiestLedColour, targetType, "SATURATED", null);

         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "QueryResultFlagsToLedColourTypeConverter: Cannot convert value");
         return DependencyProperty.UnsetValue;
      }


      /// <summary>
      /// Currently not supported, simply returns DependencyProperty.UnsetValue and registers an error in the trace
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "QueryResultFlagsToLedColourTypeConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }


      private static bool IsFlagSet(QueryResultFlags QueryResultFlags, QueryResultFlags flag)
      {
         // Every bit of flag must be set. A zero flag always counts as set.
         return (QueryResultFlags & flag) == flag;
      }

      private static bool IgnoreAllChildrenAreOnline()
      {
         return Options.Options.IgnoreQueryResultFlagsAllChildrenAreOnline;
      }

      /// <summary>
      /// By default both flags are required. The option drops the AllChildrenAreOnline
      /// requirement.
      /// </summary>
      private static bool IsRequestSuccessful(QueryResultFlags value)
      {
         if(!IgnoreAllChildrenAreOnline())
            return IsFlagSet(value, QueryResultFlags.RequestSucceeded) &&
                IsFlagSet(value, QueryResultFlags.AllChildrenAreOnline);
         return IsFlagSet(value, QueryResultFlags.RequestSucceeded);
      }
   }
}
