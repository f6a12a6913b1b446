using System;

namespace AssignerGroups
{
    interface SelectionQueue
    {
        event EventHandler timerHeader;
        bool RegisterAddin();
        void RebuildBookmark();
    }
}
