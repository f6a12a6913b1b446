using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.NetworkTypes;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts an PriroraSampleRate enumeration to a display name and vice versa
    /// </summary>
   public sealed class SampleRateConverter : IValueConverter
   {
      #region properties

      /// <summary>
      /// One shared instance serves every binding because the converter holds no state.
      /// </summary>
      private static readonly SampleRateConverter s_instance = new();

      public static SampleRateConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts an PriroraSampleRate enumeration to a string display version
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if(value is SampleRate rate)
            return SampleRateDisplayNames.ToDisplayName(rate);
         // Null and any non-SampleRate value show the text "unknown" instead of failing.
         return "unknown";
      }


      /// <summary>
      /// Converts a string version of an PriroraSampleRate enumeration to an PriroraSampleRate enumeration
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if(value is string display)
         {
            var rate = SampleRateDisplayNames.ToSampleRate(display);
            // A name the lookup does not know gives UnsetValue.
            if(rate.HasValue)
               return rate.Value;
         }
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "SampleRateConverter: ConvertBack unexpected value type");
         return System.Windows.DependencyProperty.UnsetValue;
      }
   }
}
