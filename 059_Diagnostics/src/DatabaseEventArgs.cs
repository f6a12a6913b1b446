/*
 * Extension helpers for diagnostics: describing a DispatcherTimer's Tick handlers through a
 * private field read by reflection, converting Stopwatch ticks to milliseconds, rejecting unusable
 * dispatcher priorities, and naming a stack frame's method with its declaring type.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal static class DatabaseEventArgs
    {
        /// <summary>
        /// Looked up once through reflection, because the Tick event's delegate is not public.
        /// </summary>
        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField( "Tick", BindingFlags.NonPublic | BindingFlags.Instance );

		public static string DescribeTickHandlers( this DispatcherTimer timer )
		{
			var tickMembers = (MulticastDelegate)DatabaseEventArgs.TickField.GetValue( timer );
			if( tickMembers == null )
				return string.Empty;

			var invocationList = tickMembers.GetInvocationList();
			int listSize = invocationList.Length;
			var text = new StringBuilder();

			if( listSize > 0 )
			{
				var head = invocationList[0];
				// Only the first handler is written out. For example, three handlers give "
				// {target, method} + 2 more" followed by a newline.
				text.Append( "    {" ).Append( head.Target ).Append( ", " ).Append( head.Method ).Append( "}" );

				if( listSize > 1 )
					text.Append( " + " ).Append( listSize - 1 ).Append( " more\n" );
			}

			return text.ToString();
		}

        public static long ToMilliseconds( this long timestamp )
        {
            // Multiplying before dividing keeps sub-second precision. For example, 5,000,000 ticks
            // at a 10,000,000 Hz frequency give 500.
            return timestamp * 1000 / Stopwatch.Frequency;
        }
        public static bool IsValid( this DispatcherPriority priority )
        {
            switch (priority)
	        {
                // Invalid and Inactive are the only priorities that are rejected.
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
	        }
        }

		public static string ToMethodName( this StackFrame frame )
		{
			var methodBase = frame.GetMethod();

			string method_name = methodBase.Name;

			var type = methodBase.DeclaringType;
			// DeclaringType can be null, and in that case only the bare method name is returned.
			if( type != null )
				return type.FullName + "." + method_name;

			return method_name;
		}
    }
}
