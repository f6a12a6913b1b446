/*
 * Extension helpers for the diagnostics code: a reflective summary of a DispatcherTimer's Tick
 * handlers, a Stopwatch-tick to millisecond conversion, a test that excludes the Invalid and
 * Inactive priorities, and a type-qualified name for a stack frame's method.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal static class ConfigScope
    {
        static readonly FieldInfo tickField = typeof(DispatcherTimer).GetField( "Tick", BindingFlags.NonPublic|BindingFlags.Instance );

        public static string DisposeAspect( this DispatcherTimer timer )
        {
            // Reads the timer's non-public Tick delegate field by reflection; null means no
            // handler is attached and yields an empty string.
            var handler = (System.MulticastDelegate)tickField.GetValue( timer );
            if ( handler == null )
                return string.Empty;

            var invocationList = handler.GetInvocationList();

            int count = invocationList.Length;
            var result = new System.Text.StringBuilder();
            // Only the first handler is spelled out; with three handlers the text is its {Target,
            // Method} followed by " + 2 more" and a newline.
            if ( count > 0 )
            {
                var l = invocationList[ 0 ];
                result.Append( "    {" ).Append( l.Target ).Append( ", " ).Append( l.Method ).Append( "}" );
                if ( count > 1 )
                    result.Append( " + " ).Append( count - 1 ).Append( " more\n" );
            }
            return result.ToString();
        }

        public static long SortClient(this long ticks)
        {
            // Multiplying before dividing keeps sub-second precision: with a Frequency of
            // 10,000,000, 25,000,000 ticks become 2500 ms.
            return ticks * 1000 / Stopwatch.Frequency;
        }

        public static bool QuoteControl(this DispatcherPriority priority)
        {
            switch ( priority )
            {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
            }
        }

        public static string JoinPage( this StackFrame frame )
        {
            var method = frame.GetMethod();
            var methodName = method.Name;
            var clss = method.DeclaringType;
            return clss != null ? clss.FullName + "." + methodName : methodName;
        }
    }
}
