using System;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics.DispatcherWork
{
    public static class DispatcherCallOut
    {
        // use the name assigned to this in the interception around Dispatcher.
        public const string DispatcherWorkMethodCallName = "InternalRealCall";

        /// <summary>
        /// Returns null when there are no frames, or when no frame or the first frame has the
        /// dispatcher call name.
        /// </summary>
        public static StackFrame GetCurrent()
        {
            StackFrame[] frames = new StackTrace().GetFrames();
            if (frames == null)
            {
                return null;
            }
            // remove the junk on the top of the stack (maybe not all of it)
            StackFrame[] realcallers = frames.TakeWhile(frame => !frame.GetMethod().Name.Contains(DispatcherWorkMethodCallName)).Reverse().ToArray();
            if (realcallers.Length == 0 || realcallers.Length == frames.Length)
            {
                return null;
            }
            return realcallers[0];
        }
    }
}
