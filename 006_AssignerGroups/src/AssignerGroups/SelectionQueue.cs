/*
 * Interface declaring one event, a boolean-returning method and a void method.
 */
using System;

namespace PRIRORA.AssignerGroups
{
    interface SelectionQueue
    {
        event EventHandler timerHeader;
        bool RegisterAddin();
        void RebuildBookmark();
    }
}
