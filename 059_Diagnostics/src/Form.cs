/*
 * Walks the current call stack outward from MethodCallFrame and returns the frame that was called
 * directly by the nearest method whose name contains "InternalRealCall". It returns null when no
 * frames are available or no such method is found.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
	{
    public static class Form
        {
        public const string InternalRealCall = "InternalRealCall";

        public static StackFrame MethodCallFrame()
            {
            var stackTrace = new StackTrace();
            StackFrame[] frames = stackTrace.GetFrames();

            if ( frames == null )
                {
                return null;
                }

            StackFrame[] aggregatedCallers = frames
                .TakeWhile( frame => frame.GetMethod().Name.Contains( InternalRealCall ) == false )
                .Reverse()
                .ToArray();

            if ( aggregatedCallers.Length == 0 || aggregatedCallers.Length == frames.Length )
                {
                return null;
                }

            return aggregatedCallers[0];
            }
        }
	}
