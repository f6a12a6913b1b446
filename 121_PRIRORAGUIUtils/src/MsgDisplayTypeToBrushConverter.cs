/*
 * Maps message display types to brushes for WPF bindings: each instance holds a fixed table built
 * in its constructor plus a default brush, and Convert looks the value up in that table. The two
 * shared instances differ only in that default, white for foreground and transparent for
 * background.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts PRIRORA.DisplayUtils.MsgDisplayType value to an appropriate brush
   /// </summary>
   public sealed class MsgDisplayTypeToBrushConverter : IValueConverter
   {
      #region fields

      private readonly Brush m_default;
      /// <summary>
      /// Built per instance rather than shared, because the Undefined entry takes the instance's
      /// own default brush.
      /// </summary>
      private readonly Dictionary<MsgDisplayType, Brush> m_dictionary;

      #endregion

      #region constructor

      /// <summary>
      /// The brush given here serves twice: as the Undefined entry and as the fallback for any
      /// value missing from the table.
      /// </summary>
      public MsgDisplayTypeToBrushConverter(Brush defaultBrush)
      {
         m_default = defaultBrush;
         m_dictionary = new Dictionary<MsgDisplayType, Brush>
         {
            {MsgDisplayType.Error, Brushes.Red},
            {MsgDisplayType.Warning, Brushes.DarkOrange},
            {MsgDisplayType.Info,Brushes.CornflowerBlue},
            {MsgDisplayType.GroupMemberInfo,Brushes.ForestGreen},
            {MsgDisplayType.Callback,Brushes.BlueViolet},
            {MsgDisplayType.Custom,Brushes.Transparent},
            {MsgDisplayType.Undefined,defaultBrush }
         };
      }

      #endregion

      #region properties

      public static MsgDisplayTypeToBrushConverter ForegroundInstance { get; } = new MsgDisplayTypeToBrushConverter(Brushes.White);

      public static MsgDisplayTypeToBrushConverter BackgroundInstance { get; } = new MsgDisplayTypeToBrushConverter(Brushes.Transparent);

      #endregion

      #region IValueConverter interface

      /// <summary>
      /// Converts MsgDisplayType to its brush
      /// </summary>
      /// <param name="value">The MsgDisplayType value</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns>The brush for the value, or the default brush if the value has none</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         try
         {
            // Unboxing throws for null or for any boxed type other than MsgDisplayType, so every
            // bad input ends in the catch below.
            MsgDisplayType reason = (MsgDisplayType)value;

            // A MsgDisplayType with no entry, such as an out-of-range number cast to the enum,
            // gets the default brush rather than an error.
            return m_dictionary.ContainsKey(reason) ? m_dictionary[reason] : m_default;
         }
         catch(Exception)
         {
            _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "MsgDisplayTypeToBrushConverter: Cannot convert non-MsgDisplayType value!");
            // UnsetValue tells the binding no value was produced, so the target property keeps its
            // fallback or default.
            return DependencyProperty.UnsetValue;
         }
      }

      /// <summary>
      /// MsgDisplayType converter does not support ConvertBack!
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "MsgDisplayTypeToBrushConverter: Cannot convert backwards!");
         return null;
      }

      #endregion
   }
}
