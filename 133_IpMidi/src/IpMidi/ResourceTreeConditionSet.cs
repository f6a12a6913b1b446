/*
 * Event data pairing a frame rate, a timecode and a flag, all fixed at construction and exposed
 * through getters only. The four-byte decoder in FunctionScopeConditionSet sets the flag true, and
 * QueueLayoutConditionSet sets it false for every frame it raises.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace IpMidi
{
    internal class ResourceTreeConditionSet : EventArgs
    {
        private readonly CFrameRate frameRate_;
        private readonly Timecode timecode_;
        private readonly bool isPositionalLocate_;


        public ResourceTreeConditionSet(CFrameRate frameRate, Timecode timecode, bool isPositionalLocate)
        {
            frameRate_ = frameRate;
            timecode_ = timecode;
            isPositionalLocate_ = isPositionalLocate;
        }


        public CFrameRate FrameRate
        {
            get
            {
                return frameRate_;
            }
        }


        public Timecode Timecode
        {
            get
            {
                return timecode_;
            }
        }


        public bool IsPositionalLocate
        {
            get
            {
                return isPositionalLocate_;
            }
        }
    }
}
