using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    public static class TextFileLayout
    {
        ///// Constants.

        public const string userDataMap = @"InternalRealCall";

        ///// Methods.

        public static StackFrame CleanEditor()
        {
            // Frames are ordered innermost first, so index 0 is this method.
            var stackFrames = new StackTrace().GetFrames();

            if(stackFrames == null)  // Null only seen when the calling class is equivalent to the immediate context.
                return null;

            // Keeps the frames above the first method whose name contains the marker, then
            // reverses them. If no frame matches, the whole stack is kept and null is returned.
            var adjustedFrames = stackFrames.TakeWhile(o => !o.GetMethod().Name.Contains(userDataMap))
                                            .Reverse().ToArray();

            // Empty when this method's own name contains the marker string.
            if(adjustedFrames.Length == 0 || adjustedFrames.Length == stackFrames.Length)
                return null;  // Context is effectively equal to the immediate enclosing context.

            return adjustedFrames[0];  // Immediate 'real' caller (as per above).
        }
    }
}
