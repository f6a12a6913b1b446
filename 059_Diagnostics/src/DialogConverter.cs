/*
 * Returns the stack frame called directly by the innermost method whose name contains
 * InternalRealCall, or null when the stack is unavailable or no such method is on it.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    public static class DialogConverter
    {
        public const string urlList = "InternalRealCall";

        public static StackFrame DetachBookmark()
        {
            var stackTrace = new StackTrace();
            var frames = stackTrace.GetFrames();

            if (frames == null)
                return null;

            var selfCalls = frames.TakeWhile(IsNotSelfCall);
            // Reversing puts the frame just below the marker first.
            var desired = selfCalls.Reverse().ToArray();

            if (desired.Length == 0 || desired.Length == frames.Length)
                return null;

            return desired[0];
        }

        static bool IsNotSelfCall(StackFrame frame)
        {
            return !frame.GetMethod().Name.Contains(urlList);
        }
    }
}
