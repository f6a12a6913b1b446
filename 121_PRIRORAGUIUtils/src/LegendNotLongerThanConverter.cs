using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils;

/// <summary>
/// Converts a string[] of signal/path names and an a max number of characters into a string that summarises the contents of the string[]
/// </summary>
public sealed class LegendNotLongerThanConverter : IValueConverter
{
   #region properties

   /// <summary>
   /// One shared instance serves every binding because the converter holds no state.
   /// </summary>
   private static readonly LegendNotLongerThanConverter s_instance = new();

   public static LegendNotLongerThanConverter Instance => s_instance;

   #endregion


   #region methods

   /// <summary>
   /// Converts a string[] of signal/path names and an a max number of characters into a string that summarises the contents of the string[]
   /// </summary>
   /// <param name="value">The string[] of signal names</param>
   /// <param name="targetType"></param>
   /// <param name="parameter">the string version of an int number specifying the max number of characters</param>
   /// <param name="culture"></param>
   /// <returns></returns>
   public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
   {
      // A null legend gives an empty string, so an unbound list shows blank text instead of an
      // error.
      if(value == null)
         return string.Empty;
      // The limit is checked before the cast, so a missing parameter is reported even when the
      // value is valid.
      if(parameter == null)
      {
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "LegendNotLongerThanConverter: max characters must be specified in parameter");
         return DependencyProperty.UnsetValue;
      }
      string[] labelStrings;
      try
      {
         // This is a direct cast, so only a real string[] passes. A List<string>, for example,
         // lands in the catch and yields UnsetValue.
         labelStrings = (string[])value;
      }
      catch(InvalidCastException)
      {
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None,
                "LegendNotLongerThanConverter: value must specify legend strings that can be cast to string[]");
         return DependencyProperty.UnsetValue;
      }
      // Going through ToString lets the parameter be a string or a boxed int. For example, "12"
      // gives a limit of 12.
      if(!(Int32.TryParse(parameter.ToString(), out int levelOfComplexity)))
      {
         Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None,
           "LegendNotLongerThanConverter: parameter must specify a max number of characters that can be parsed to int");
         return DependencyProperty.UnsetValue;
      }
      return PrepareEventArgs.LegendNotLongerThan(labelStrings, levelOfComplexity, false);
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
      Source.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None, "LegendNotLongerThanConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
   }
   #endregion
}
