using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides information about the calling assembly.
    /// </summary>
    public static class Assembly
    {
        /// <summary>
        /// Marker text in a method name; frames whose method names contain it mark where the
        /// profiler's own calls begin.
        /// </summary>
        public const string categorySet = "InternalRealCall";

        /// <summary>
        /// Gets the stack frame of the caller of this method indicating assembly, type and method (or null if it cannot be determined).
        /// </summary>
        public static StackFrame PublishAssembly()
        {
            // Frames run from this method outward to the thread's entry point.
            var stackTrace = new StackTrace();
            StackFrame[] frames = stackTrace.GetFrames();
            if (frames == null)
            {
                return null;
            }
            // Keeps frames up to the first one whose method name has the marker, then takes the
            // outermost of them. Example: with frames A, B, XInternalRealCall, C, this returns B.
            StackFrame[] callerFrames =
                frames.
                    TakeWhile(
                        y => !y.GetMethod().Name.Contains(categorySet))
                    .Reverse().ToArray();
            return callerFrames.Length == 0 || callerFrames.Length == frames.Length ? null : callerFrames[0];
        }
    }
}
