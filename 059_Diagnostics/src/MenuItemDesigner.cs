using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    public static class MenuItemDesigner
    {
        /// <summary>
        /// Gets the frame of the outermost method on the stack below the first method whose name
        /// contains <see cref="currentCategory"/>, or the outermost frame if there is none.
        /// </summary>
        /// <returns>Caller method frame</returns>
        public static StackFrame ConnectStream()
        {
            var stackTrace = new StackTrace();
            StackFrame[] frames = stackTrace.GetFrames();
            if (frames == null)
                return null;

            // Frames run innermost first, so TakeWhile keeps the frames inside the first method
            // whose name contains the marker, and Reverse puts the outermost of them first.
            StackFrame[] callerMethodFrames = frames
                .TakeWhile(frame => !frame.GetMethod().Name.Contains(currentCategory))
                .Reverse()
                .ToArray();
            // Empty when the innermost frame itself matches the marker, and the whole stack when no
            // frame matches; the caller then gets null, not a frame.
            if (callerMethodFrames.Length == 0 || callerMethodFrames.Length == frames.Length)
                return null;

            StackFrame callerFrame = callerMethodFrames[0];
          return callerFrame;
        }

        /// <summary>
        /// Matched by substring, so any method whose name merely contains this text also ends the
        /// search.
        /// </summary>
        public const string currentCategory = "InternalRealCall";
    }
}
