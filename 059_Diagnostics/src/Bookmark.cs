/*
 * Returns the frame of the method called directly by the nearest enclosing frame whose method name
 * contains RealCallMethodName. It collects the frames below that one, reverses them and takes the
 * outermost.
 */
using System.Diagnostics;
using System.Linq;


namespace PRIRORA.Diagnostics
{
    public static class Bookmark
    {
        public const string RealCallMethodName = "InternalRealCall";

        public static StackFrame GetCaller()
        {
            var stackTrace = new StackTrace();
            var stackFrames = stackTrace.GetFrames();
            if( stackFrames == null )
                return null;

            var notDispatcherFrames = stackFrames
                .TakeWhile( sf => !sf.GetMethod().Name.Contains( RealCallMethodName ) )
                .Reverse()
                .ToArray();
            // Equal lengths mean no such frame is on the stack, so null is returned.
            if( notDispatcherFrames.Length == 0 || notDispatcherFrames.Length == stackFrames.Length )
                return null;

            return notDispatcherFrames[ 0 ];
        }
    }
}
