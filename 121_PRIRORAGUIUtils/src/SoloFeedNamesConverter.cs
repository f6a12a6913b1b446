using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts a PathMainSoloFeedPoint to a display name
   /// </summary>
   public sealed class SoloFeedNamesConverter : IValueConverter
   {
      #region properties

      /// <summary>
      /// One shared instance serves every binding because the converter holds no state.
      /// </summary>
      private static readonly SoloFeedNamesConverter s_instance = new();

      public static SoloFeedNamesConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts a PathMainSoloFeedPoint to a display name or blank ("") if null.
      /// </summary>
      /// <param name="value">The PathMainSoloFeedPoint</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The target type is checked before null, so a non-string target fails even when the
         // value is null.
         if(targetType != typeof(string))
         {
            Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "SoloFeedNamesConverter: Expecting to convert to string");
            return DependencyProperty.UnsetValue;
         }
         if(value == null)
            return string.Empty;
         // The type must match exactly, so only a PathMainSoloFeedPoint passes.
         if(value.GetType() != typeof(PathMainSoloFeedPoint))
         {
            Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "SoloFeedNamesConverter: Unexpected value type");
            return DependencyProperty.UnsetValue;
         }
         return SoloFeedNames.FullDisplayName((PathMainSoloFeedPoint)value);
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
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "SoloFeedNamesConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }

   }
}
