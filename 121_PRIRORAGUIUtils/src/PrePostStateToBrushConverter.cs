using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts the state of the stereo pre/post state to a appropriate brush to
   /// highlight pre/post
   /// </summary>
   public sealed class PrePostStateToBrushConverter : IValueConverter
   {
      #region static members

      private static readonly PrePostStateToBrushConverter s_instance;
      private static readonly SolidColorBrush s_brushOn;
      private static readonly SolidColorBrush s_brushOff;


      /// <summary>
      /// The resources are read once, on first use. Application.Current must hold them by then, and
      /// later replacements are not picked up.
      /// </summary>
      static PrePostStateToBrushConverter()
      {
         s_instance = new PrePostStateToBrushConverter();
         // TryFindResource gives null for a missing key, so the brush returned can be null. A
         // resource of another brush type makes the cast throw.
         s_brushOn = (SolidColorBrush)Application.Current.TryFindResource("LedGreenBackgroundBrush");
         s_brushOff = (SolidColorBrush)Application.Current.TryFindResource("LedBackgroundBrush");
      }

      public static PrePostStateToBrushConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts the state of the stereo pre/post state to a appropriate brush to
      /// highlight pre/post
      /// </summary>
      /// <param name="value">Must be a boolean, where true represents pre and false represents post</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if(value is bool valueObject)
         {
            // true means pre and shows the on brush. false means post.
            return valueObject ? s_brushOn : s_brushOff;
         }

         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "PrePostStateToBrushConverter: Cannot convert a non-bool value");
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
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "PrePostStateToBrushConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }
   }
}
