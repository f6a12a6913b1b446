using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts a value of LedColourType to an appropriate brush
   /// </summary>
   public sealed class PathLineConverter : IValueConverter
   {
      #region static members

      private static readonly PathLineConverter s_instance;
      private static readonly Dictionary<LedColourType, SolidColorBrush> s_brushesByLedColour;

      /// <summary>
      /// This runs once, before the first use of Instance.
      /// </summary>
      static PathLineConverter()
      {
         s_instance = new PathLineConverter();

         // Off, White and Pop use built-in brushes. The rest are built from fixed RGB values.
         s_brushesByLedColour = new Dictionary<LedColourType, SolidColorBrush>
         {
            { LedColourType.Off, Brushes.Transparent },
            { LedColourType.White, Brushes.White },
            { LedColourType.Red, new SolidColorBrush(Color.FromRgb(179, 21, 20)) },
            { LedColourType.Green, new SolidColorBrush(Color.FromRgb(36, 168, 31)) },
            { LedColourType.Blue, new SolidColorBrush(Color.FromRgb(47, 48, 156)) },
            { LedColourType.Cyan, new SolidColorBrush(Color.FromRgb(22, 140, 142)) },
            { LedColourType.Magenta, new SolidColorBrush(Color.FromRgb(153, 30, 154)) },
            { LedColourType.Yellow, new SolidColorBrush(Color.FromRgb(153, 153, 29)) },
            { LedColourType.Orange, new SolidColorBrush(Color.FromRgb(177, 103, 30)) },
            { LedColourType.Purple, new SolidColorBrush(Color.FromRgb(109, 38, 178)) },
            { LedColourType.GreenYellow, new SolidColorBrush(Color.FromRgb(49, 183, 112)) },
            { LedColourType.RedPurple, new SolidColorBrush(Color.FromRgb(178, 58, 119)) },
            { LedColourType.Periwinkle, new SolidColorBrush(Color.FromRgb(100, 106, 204)) },
            { LedColourType.Pop, Brushes.Black }
         };

         //freeze the resource brushes
         foreach(var brush in s_brushesByLedColour.Values)
         {
            // Frozen brushes can be shared across threads and carry no change tracking. Built-in
            // Brushes members are already frozen, and CanFreeze skips any brush that cannot be
            // frozen.
            if(brush.CanFreeze)
            {
               brush.Freeze();
            }
         }
      }

      public static PathLineConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts a LedColourType value to a brush suitable for displaying the
      /// colour in a LED UI control
      /// </summary>
      /// <param name="value">Must be a LedColourType to be able to generate a brush</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns>A brush corresponding to the LED colour</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // A colour with no entry in the table falls through to the error path, like a wrong type
         // does.
         if(value is LedColourType type && s_brushesByLedColour.TryGetValue(type, out SolidColorBrush brush))
         {
            return brush;
         }
         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "PathLineConverter: Cannot convert value to a brush.");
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
         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "PathLineConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }
   }
}
