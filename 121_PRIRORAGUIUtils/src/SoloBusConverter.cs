using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using static GUIUtils.ConverterTrace;


namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts a SoloBusToFeed to a display name
   /// </summary>
   public sealed class SoloBusConverter : IValueConverter
   {
      #region properties

      /// <summary>
      /// One shared instance serves every binding because the converter holds no state.
      /// </summary>
      private static readonly SoloBusConverter s_instance = new();

      public static SoloBusConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts a SoloBusToFeed to a display name or blank ("") if null.
      /// </summary>
      /// <param name="value">The SoloBusToFeed, or its name</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // An unset value passes straight through, so a not-yet-resolved binding stays unset.
         if(value == DependencyProperty.UnsetValue)
            return DependencyProperty.UnsetValue;
         if(value == null)
            return string.Empty;

         // Both the enum and its name string are accepted. Enum.TryParse also accepts numeric text
         // such as "3", even for undefined values.
         if(Enum.TryParse(value.ToString(), out SoloBusToFeed returnValue))
            return SoloFeedNames.FullDisplayName(returnValue);
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error,
                           (int)PRIRORA.Severity.SubTrace.None, "SoloBusConverter: Unexpected value type '{0}'",
                           value.GetType());
         return DependencyProperty.UnsetValue;

      }

      /// <summary>
      /// Not currently supported, simply returns DependencyProperty.UnsetValue and records the error in the trace
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "SoloBusConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }

   }

}
