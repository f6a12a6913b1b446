using PRIRORA.NetworkTypes.Enums;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using PRIRORA.Severity;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts NoteValue to canvas position
   /// NoteValueEditor.xaml uses this converter to provide locations within the canvas where
   /// each note value should start. These converters use the background styles to pick out
   /// locations in the existing StackPanel layout e.g. whole notes at '0', half notes at '20',
   /// quater notes at '40' etc.
   /// </summary>
   public class NoteValueToCanvasLocationConverter : IValueConverter
   {
      #region properties

      private static readonly NoteValueToCanvasLocationConverter s_instance = new();

      public static NoteValueToCanvasLocationConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Converts NoteValue to canvas position
      /// NoteValueEditor.xaml uses this converter to provide locations within the canvas where
      /// each note value should start. These converters use the background styles to pick out
      /// locations in the existing StackPanel layout e.g. whole notes at '0', half notes at '20',
      /// quater notes at '40' etc.
      /// </summary>
      /// <param name="value">Must be a NoteValue</param>
      /// <param name="targetType"></param>
      /// <param name="parameter">Must be a string with a value of either "Left" or "Top". 
      /// This specifies whether the value to be returned should be for the button's
      /// left coordinate or its top coordinate</param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Only an exact NoteValue passes this check.
         if(!(value.GetType() == typeof(NoteValue)))
         {
            Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "NoteValueToCanvasLocationConverter: value must be a NoteValue entry.");
            return DependencyProperty.UnsetValue;
         }
         // The match is case-sensitive, so "left" is not recognised and falls to "Top" handling or
         // the error.
         var left = parameter.ToString() == "Left";
         // Placement works by searching the enum member's name for words, so renaming NoteValue
         // members moves the buttons.
         var noteValue = ((NoteValue)value).ToString();

         if(left)
         {
            // FindResource throws if the key is absent. The resource must be a double, and the
            // cast truncates any fraction.
            var buttonWidth = Application.Current.FindResource("NoteValue.ButtonWidth");
            int width = 0;
            if(buttonWidth != null)
               width = (int)(double)buttonWidth;
            // Dotted is tested before Triplet, so a name containing both goes to the first column.
            if(noteValue.Contains("Dotted"))
               return 2;
            if(noteValue.Contains("Triplet"))
               return 10 + (width * 2);
            // Columns are 4 apart plus one button width each. With a width of 30: dotted gives 2,
            // plain gives 36 and triplet gives 70.
            return 6 + width;
         }
         else if(parameter.ToString() == "Top")
         {
            var buttonHeight = Application.Current.FindResource("NoteValue.ButtonHeight");
            int height = 0;
            if(buttonHeight != null)
               height = (int)(double)buttonHeight;
            // Rows are 4 apart plus one button height each. With a height of 20: whole 2, half 26,
            // quarter 50, eighth 74, sixteenth 98.
            if(noteValue.Contains("Whole"))
               return 2;
            if(noteValue.Contains("Half"))
               return 6 + height;
            if(noteValue.Contains("Quarter"))
               return 10 + (height * 2);
            if(noteValue.Contains("Eighth"))
               return 14 + (height * 3);
            if(noteValue.Contains("Sixteenth"))
               return 18 + (height * 4);
         }
         // This is also reached with "Top" when the note name contains none of the row words.
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "NoteValueToCanvasLocationConverter: parameter not recognised. Must be \"Left\" or \"Top\".");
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
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "NoteValueToCanvasLocationConverter: ConvertBack not supported.");
         return DependencyProperty.UnsetValue;
      }
   }
}
