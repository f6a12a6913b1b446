/*
 * Finds, on the current call stack, the frame of the method called directly by the nearest method
 * whose name contains the marker text.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    public static class XmlFileStream
    {
        public static StackFrame    ReduceSelection()
        {
            var     st     = new StackTrace();
            var     frames = st.GetFrames();
            if( frames == null )
                return  null;

            // Frames are walked from this method outward and cut at the first method whose name
            // contains the marker. Reversing them puts the frame just inside that method at index
            // 0. The frames [this, A, B, InternalRealCallX, ...] give [B, A, this], and B is
            // returned.
            var     trackedFrames =  frames.TakeWhile( frame => !frame.GetMethod().Name.Contains( queryID ) )
                                           .Reverse()
                                           .ToArray();
            // Empty when the very first frame already matches the marker; the whole stack when none does.
            if( trackedFrames.Length == 0 || trackedFrames.Length == frames.Length )
                return  null;

            return  trackedFrames[0];
        }

        public const string     queryID = "InternalRealCall";
    }
}
