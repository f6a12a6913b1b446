using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
   /// <summary>
   /// Convert with a RPN string parameter.
   /// </summary>
   /// <remarks>
   /// IMultiVauleConverter that will take in the converter parameter as an RPN-stack and evaluate using the IMultiValueConverter values
   /// Supports the four basic maths operators (/+-*) and double numbers in the form of a string
   /// supports inserting the multi-converter values with the [#] syntax, where # is a 0-based index into the IMultiValueConverter value array
   /// </remarks>
   public sealed class ReversePolishMultiConverter : IMultiValueConverter
   {
      #region properties

      /// <summary>
      /// Each access creates a new instance.
      /// </summary>
      public static ReversePolishMultiConverter Instance => new();

      #endregion


      /// <summary>
      /// Converts a value by treating the parameter instructions as a Reverse Polish Notation (RPN) formula.
      /// </summary>
      /// <param name="values">
      /// The maximum zero-based index of the array is always one less than the number of converter values. This converter can contain any number of values.
      /// If any of the binding objects return a value of DependencyProperty.UnsetValue, this converter also returns DependencyProperty.UnsetValue.
      /// </param>
      /// <param name="targetType"></param>
      /// <param name="parameter">
      /// the Reverse Polish Notation (RPN) formula.
      /// supports the four maths operators (+ - * /) and double or int numbers in the form of a string
      /// supports inserting the multi-converter values with the [#] syntax, where # is the 0-based index into the values array
      /// </param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // Any null or unset input aborts the whole formula before parsing starts.
         foreach(var value in values)
         {
            if(value == null || value == DependencyProperty.UnsetValue)
            {
               return DependencyProperty.UnsetValue;
            }
         }

         if(parameter is string rpnStr && rpnStr.Length > 0)
         {
            //split the string by spaces
            string[] instructions = rpnStr.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            //create RPN stack
            Stack<string> stack = new();
            try
            {
               //loop through the RPN instructions
               foreach(string instruction in instructions)
               {
                  // Dispatch is on the first character only, so "-5" is read as the minus
                  // operator. A negative literal must be written as "0 5 -". ".5" is rejected.
                  switch(instruction[0])
                  {
                     case '/':
                     case '+':
                     case '-':
                     case '*':
                     {
                        /*RPN operators, pop two numbers from the top of the stack,
                        perform the associated mathematical function then push the
                        result back onto the stack*/
                        double operand2 = double.Parse(stack.Pop());
                        double operand1 = double.Parse(stack.Pop());

                        switch(instruction[0])
                        {
                           case '/':
                              // Results are written and read back by
                              // double.Parse with the current culture.
                              stack.Push((operand1 / operand2).ToString());
                              break;
                           case '+':
                              stack.Push((operand1 + operand2).ToString());
                              break;
                           case '-':
                              stack.Push((operand1 - operand2).ToString());
                              break;
                           case '*':
                              stack.Push((operand1 * operand2).ToString());
                              break;
                        }

                        break;
                     }
                     case '[':
                     {
                        //A value argument
                        //push the value from the values array
                        stack.Push(values[int.Parse(instruction.Substring(1, instruction.Length - 2))]?.ToString());
                        break;
                     }
                     case '0':
                     case '1':
                     case '2':
                     case '3':
                     case '4':
                     case '5':
                     case '6':
                     case '7':
                     case '8':
                     case '9':
                     {
                        //a number argument
                        //push the number to the stack
                        stack.Push(instruction);

                        break;
                     }
                     default:
                     {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None,
                              "Unrecognised item detected in the RPN formula within parameter: {0}", instruction);
                        return DependencyProperty.UnsetValue;
                     }
                  }
                  s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)PRIRORA.Severity.SubTrace.None,
                        "The top of the stack now contains: {0}",
                        stack.Count > 0 ? stack.Peek() : "nothing!");
               }

               s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)PRIRORA.Severity.SubTrace.None,
                     "Successfully returning value: {0}",
                     stack.Count > 0 ? stack.Peek() : "nothing!");

               //if the RPN program has been correctly formed, there should be only one number on
               //the stack - the result of the calculation
               return double.Parse(stack.Pop());
            }
            catch(Exception exception)
            {
               s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None,
                     "An exception was thrown, when thrown the top of the stack was {0}   The exception: {1}",
                     stack.Count > 0 ? stack.Peek() : "nothing!", exception);
               return DependencyProperty.UnsetValue;
            }
         }
         else
         {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)PRIRORA.Severity.SubTrace.None,
                  "The RPN formula that's supposed to be within parameter is empty");
            return DependencyProperty.UnsetValue;
         }
      }

      public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException("Cannot convert back");
      }

      /// <summary>
      /// The SeverityTraceSource instance that traces
      /// </summary>
      private static readonly SeverityTraceSource s_trace = new(nameof(ReversePolishMultiConverter));
   }
}
