/*
 * Static extension helpers for dispatcher diagnostics: they describe a DispatcherTimer's Tick
 * handlers through reflection, name a stack frame's method with its declaring type, convert
 * Stopwatch ticks to milliseconds, and test whether a DispatcherPriority counts as pending;
 * XmlFileSerializer uses the last three.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
   internal static class EmulatorToken
   {
      private static readonly FieldInfo TickField = typeof( DispatcherTimer ).GetField( "Tick",
                                                                                      BindingFlags.Instance |
                                                                                      BindingFlags.NonPublic );

      public static string Listeners( this DispatcherTimer timer )
      {
         var multicastDelegate = ( MulticastDelegate )TickField.GetValue( timer );
         // An empty string means no handlers, which XmlFileSerializer.ToString checks to omit the
         // listener line.
         if( multicastDelegate == null )
            return string.Empty;
         Delegate[] invocationList = multicastDelegate.GetInvocationList();
         int        count = invocationList.Length;
         var        s = new StringBuilder();
         if( count > 0 )
         {
            Delegate listener = invocationList [ 0 ];
            s.Append( "    {" ).Append( listener.Target ).Append( ", " ).Append( listener.Method ).Append( "}" );
            // Only the first handler is described; for three handlers this appends " + 2 more".
            if( count > 1 )
               s.Append( " + " ).Append( count - 1 ).Append( " more\n" );
         }
         return s.ToString();
      }

      public static string FullMethodName( this StackFrame frame )
      {
         MethodBase method     = frame.GetMethod();
         string     methodName = method.Name;
         Type       declaring  = method.DeclaringType;
         return declaring != null ? declaring.FullName + "." + methodName : methodName;
      }

      public static long TicksAsMilliseconds( this long ticks )
      {
         // Multiplying before dividing keeps sub-second precision: 5,000,000 ticks at a frequency
         // of 10,000,000 gives 500 ms.
         return ( ticks * 1000 ) / Stopwatch.Frequency;
      }

      public static bool IsSpecificPriority( this DispatcherPriority priority )
      {
         switch( priority )
         {
            // These two count as not pending.
            case DispatcherPriority.Invalid:
            case DispatcherPriority.Inactive:
               return false;

            default:
               return true;
         }
      }
   }
}
