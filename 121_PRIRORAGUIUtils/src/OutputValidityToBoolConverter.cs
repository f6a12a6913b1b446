using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts an PriroraOutputValidity enumeration to a bool
   /// </summary>
   public class OutputValidityToBoolConverter : IValueConverter
   {
      #region properties

      /// <summary>
      /// One shared instance serves every binding because the converter holds no state.
      /// </summary>
      private static readonly OutputValidityToBoolConverter s_instance = new();

      public static OutputValidityToBoolConverter Instance => s_instance;

      #endregion


      /// <summary>
      /// Returns true if the value is PriroraOutputValidity.Valid, false otherwise
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Any other OutputValidity gives false. Null and other types give UnsetValue, not false.
         if(value is OutputValidity val)
            return val == OutputValidity.OutputValid;
         return DependencyProperty.UnsetValue;
      }

      /// <summary>
      /// Inverse conversion not supported - always returns DependencyProperty.UnsetValue
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         return DependencyProperty.UnsetValue;
      }
   }
}
