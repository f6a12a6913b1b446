using System;
using System.Globalization;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Convert with a RPN string parameter
   /// </summary>
   /// <remarks>
   /// IValueConverter that will take in the converter parameter as an RPN-stack and evaluate.
   /// Supports the four basic maths operators (/+-*) and double numbers in the form of a string
   /// </remarks>
   public sealed class ReversePolishConverter : IValueConverter
   {
      #region properties

      /// <summary>
      /// Each access creates a new instance.
      /// </summary>
      public static ReversePolishConverter Instance => new();

      #endregion


      /// <summary>
      /// Evaluates the RPN formula within the parameter, with the value available as [0]
      /// </summary>
      /// <returns>The result of the formula, or DependencyProperty.UnsetValue if it cannot be evaluated</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The single value becomes index [0] of the formula. A null value therefore yields
         // UnsetValue.
         return ReversePolishMultiConverter.Instance.Convert(new object[]{value}, targetType, parameter, culture);
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // This throws rather than returning UnsetValue.
         throw new NotSupportedException("Cannot convert back");
      }
   }
}
