using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics;
using PRIRORA.Severity;


namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Converts a value by treating the first character of the string supplied as a simple maths operator
   /// to apply to the value prior to returning the result
   /// </summary>
   public sealed class MathsConverter : IValueConverter
   {
      #region constructor

      ///<summary>
      ///Default constructor
      ///</summary>
      public MathsConverter() : base()
      {
      }

      #endregion

      #region properties

      /// <summary>
      /// A new instance of this class
      /// </summary>
      public static MathsConverter Instance => new MathsConverter();

      #endregion

      #region IValueConverter members

      /// <summary>
      /// Converts a value by treating the first character of the string supplied as a simple maths operator
      /// to apply to the value prior to returning the result
      /// 
      /// e.g. to reduce an item by 20 with the value supplied as 500 the parameter would contain "-20"
      /// This would return 480
      ///
      /// Note that the maths operator can only be the first thing in the string
      /// 
      /// </summary>
      /// <param name="value">The value prior to maths operation</param>
      /// <param name="targetType"></param>
      /// <param name="parameter">the maths operator that must be one of + - / * + will make the value go up. - will make the value got down.</param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The result starts at 0, so a non-string parameter, a one-character parameter or a
         // failed conversion of value returns 0 rather than UnsetValue.
         double? result = 0;

         if(parameter is string param)
         {

            // The parameter needs an operator followed by at least one character. "+" on its own
            // falls through and returns 0.
            if(param.Length > 1)
            {
               double operand;

               char operatr = param[0];
               // Everything after the first character is the operand, so "-20" gives the operator
               // '-' and the operand 20.
               string paramWithoutOperator = param.Substring(1, param.Length - 1);

               // This parse uses the current culture, not the culture argument.
               if(!double.TryParse(paramWithoutOperator, out operand))
               {
                  return DependencyProperty.UnsetValue;
               }

               try
               {
                  double unadjusted = System.Convert.ToDouble(value);
                  switch(operatr)
                  {
                     case '+':
                        // Addition and subtraction return the magnitude. For example, 5 with "-20"
                        // gives 15, not -15.
                        result = Math.Abs(unadjusted + operand);
                        break;

                     case '-':
                        result = Math.Abs(unadjusted - operand);
                        break;

                     case '*':
                        result = unadjusted * operand;
                        break;

                     case '/':
                        // A nonzero value divided by "/0" gives infinity rather than an exception.
                        result = unadjusted / operand;
                        break;

                     default:
                        return DependencyProperty.UnsetValue;
                  }
               }
               catch(Exception exception)
               {
                  s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, (int)SubTrace.None,
                        exception.Message + " due to invalid parameter");
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Unsupported conversion - will return DependencyProperty.UnsetValue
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

      /// <summary>
      /// The SeverityTraceSource instance that traces
      /// </summary>
      private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MathsConverter", SourceLevels.Warning);

      #endregion
   }

}
