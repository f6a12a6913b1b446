using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.DisplayUtils;
using static GUIUtils.ConverterTrace;


namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts a MidiMessage.Command to a recognised name
   /// </summary>
   public sealed class MidiMessageCommandNamesConverter : IValueConverter
   {
      #region properties

      /// <summary>
      /// One shared instance serves every binding because the converter holds no state.
      /// </summary>
      private static readonly MidiMessageCommandNamesConverter s_instance = new();

      public static MidiMessageCommandNamesConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts a MidiMessage.Command to a recognised name
      /// </summary>
      /// <param name="value">The MidiMessage.Command</param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // A null command shows as blank text.
         if(value == null)
            return string.Empty;
         // The type must match exactly. A plain number holding the same command value is rejected.
         if(value.GetType() != typeof(MidiMessage.Command))
         {
            Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "MidiMessageCommandNamesConverter: Unexpected value type");
            return DependencyProperty.UnsetValue;
         }
         return MidiMessageCommandNames.FullDisplayName((MidiMessage.Command)value);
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
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "MidiMessageCommandNamesConverter: ConvertBack not supported");
         return DependencyProperty.UnsetValue;
      }

   }
}
