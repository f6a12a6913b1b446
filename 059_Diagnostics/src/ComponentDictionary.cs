using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    ///  Extension methods
    /// </summary>
    internal static class ComponentDictionary
    {
        /// <summary>
        /// Reads the compiler-generated backing field of the Tick event through reflection, because
        /// an event's subscribers can't be read from outside its declaring type.
        /// </summary>
        private static readonly FieldInfo TickField = typeof( DispatcherTimer ).GetField( "Tick", BindingFlags.Instance | BindingFlags.NonPublic );

        /// <summary>Describes the subscribers of the timer's Tick event.</summary>
        /// <param name="timer">The dispatcher timer.</param>
        /// <returns>The first subscriber and the number of further ones, or an empty string if there are none.</returns>
        public static string GetTickSubscribers( this DispatcherTimer timer )
        {
            // see https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/WindowsBase/System/Windows/Threading/DispatcherTimer.cs

            var eventHandlers = (System.MulticastDelegate)TickField.GetValue( timer );
            // A null field means nobody is subscribed to Tick.
            if (eventHandlers == null)
                return string.Empty;

            var subscribers = eventHandlers.GetInvocationList();
            int count       = subscribers.Length;
            var subscriberList = new StringBuilder();
            if (count > 0)
            {
                // Only the first subscriber is shown in full, so the output stays one line however
                // many handlers are attached.
                var @delegate = subscribers[0];
                subscriberList.Append( "    {" ).Append( @delegate.Target ).Append( ", " ).Append( @delegate.Method ).Append( "}" );
                // The trailing newline is added only when there are further subscribers, so a
                // single subscriber gives no line break.
                if (count > 1)
                    subscriberList.Append( " + " ).Append( count - 1 ).Append( " more\n" );
            }
            return subscriberList.ToString();
        }

        /// <summary>
        /// Converts a number of <see cref="Stopwatch"/> ticks to milliseconds.
        /// </summary>
        /// <param name="ticks">The number of stopwatch ticks.</param>
        /// <returns>The duration, in milliseconds.</returns>
        public static long ToMilliseconds( this long ticks )
        {
            // Multiplies before dividing so sub-second tick counts keep their precision. For
            // example, 5,000 ticks at a Frequency of 10,000,000 gives 5,000,000 / 10,000,000 = 0
            // ms, not a fractional value. Very large tick counts can overflow the multiplication.
            return ticks * 1000 / Stopwatch.Frequency;
        }

        /// <summary>
        ///   Checks whether the dispatcher priority is an active one
        /// </summary>
        /// <param name="priority">The dispatcher priority.</param>
        /// <returns>
        ///   <c>false</c> if the priority is invalid or inactive; otherwise, <c>true</c>.
        /// </returns>
        public static bool IsActive( this DispatcherPriority priority )
        {
            // Every priority other than Invalid and Inactive counts as active, including
            // SystemIdle.
            switch (priority)
            {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>Returns a fully-qualified type and method name but not the parameters.</summary>
        /// <param name="frame">The stack frame.</param>
        /// <returns>A fully-qualified type and method name.</returns>
        public static string GetFullMethodName( this StackFrame frame )
        {
            var method = frame.GetMethod();
            var name   = method.Name;
            var type   = method.DeclaringType;
            // DeclaringType can be null, for example for global module methods, and in that case
            // only the bare method name is returned.
            if (type != null)
                return type.FullName + "." + name;

            return name;
        }
    }
}
