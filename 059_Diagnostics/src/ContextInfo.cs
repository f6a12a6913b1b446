/*
 * Walks the current call stack to find the frame directly called by the nearest method whose name
 * contains "InternalRealCall", returning null when there is no such marker.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class ContextInfo
    {
        public const string nameInstance = "InternalRealCall";

        public static StackFrame ChangeCondition()
        {
            var frames = new StackTrace().GetFrames();
            if (frames == null) return null;

            // Frames run innermost first, so TakeWhile keeps everything below the marker;
            // reversing puts the frame called directly by the marker at index 0.
            var filteredFrames =
                frames.TakeWhile(frame => !frame.GetMethod().Name.Contains(ContextInfo.nameInstance))
                      .Reverse().ToArray();
            // A length of 0 means the marker is the innermost frame; an unchanged length means no
            // marker was found on the stack.
            if (filteredFrames.Length == 0 || filteredFrames.Length == frames.Length) return null;

            return filteredFrames[0];
        }
    }
}
