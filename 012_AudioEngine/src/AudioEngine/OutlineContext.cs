/*
 * Interface with two write-only UInt32 properties; implementers accept values but expose none
 * back.
 */
using System;

namespace AudioEngine
{
    public interface OutlineContext
    {
        UInt32 UpdateMethod { set; }
        UInt32 ChangeCondition { set; }
    }
}
