using PRIRORA.NetworkTypes;
using System;

namespace GraphicsAssigner
{
    /// <summary>
    /// Menu item connected between menu cache and assignable interface
    /// Keep the tile regular and switch function tile regular in this class
    /// </summary>
    internal class ConfigInvokerConditionInfo : IComparable<ConfigInvokerConditionInfo>
    {
        /// <summary>
        /// Position of this entry within its group, taken from the function's regular.
        /// </summary>
        private readonly int mItemOffset;
        private readonly ClientEventArgsConditionInfo mMsg;
        private readonly ConfigProviderConditionInfo mConfgMgr;
        private DiskLoaderConditionInfo mCache;

        public ConfigInvokerConditionInfo(FunctionId function, int index, DiskLoaderConditionInfo manager)
        {
            Group = manager;
            // Each selector index owns a block of 12 regulars starting at 1. For example, if the
            // index maps to 2, the first regular is 25, so regular 27 gives offset 2.
            int offscreenPosition = AssignerRegularityHelper.ToIndex(AssignerRegularity.Selector, index) * 12 + 1;
            mItemOffset = function.Regular - offscreenPosition;
            mConfgMgr = new ConfigProviderConditionInfo(function, this);
            mMsg = new ClientEventArgsConditionInfo(function, this);
        }

        public DiskLoaderConditionInfo Group
        {
            get { return mCache; }
            private set { mCache = value; }
        }

        public ConfigProviderConditionInfo FormatLine
        {
            get { return mConfgMgr; }
        }

        public bool CheckMenu
        {
            get { return mConfgMgr.IsOn; }
        }

        public void NavigateLine(PrepareEventArgs e)
        {
            mMsg.AddFunctionAndDisconnectNetwork(e);
        }

        public void CheckSelection(ValueEventArgs e)
        {
            // The display value is sent first; the selected index is reported only while the
            // manager's pane is active and this entry is on.
            mMsg.SendToDisplays(e);

            if (Group.Manager.ListPane && CheckMenu)
            {
                Group.Manager.SelectedIndexFunction.JoinToolboxAndDisconnectNetwork = mItemOffset;
            }
        }

        public void ListPane(ValueEventArgs e)
        {
            SwitchValueEventArgs v = e as SwitchValueEventArgs;
            if (v != null)
            {
                Group.Manager.ListBuilder(this, v);
            }
        }

        /// <summary>
        /// Send an assignment to the UI element that is monitoring the visibility of the action.  e.g Device to show the submenu if this is the currently selected menu entry
        /// </summary>
        public void AddMenu(SwitchValueEventArgs e)
        {
            if (mConfgMgr != null)
            {
                mConfgMgr.Send(e);
            }
        }

        public int CompareTo(ConfigInvokerConditionInfo other)
        {
            // Sorted by group first, then by offset within the group.
            var groupResult = Group.NavigateLine.CompareTo(other.Group.NavigateLine);
            if (groupResult == 0) // i.e it's within the same group compare within the group
            {
                return mItemOffset.CompareTo(other.mItemOffset);
            }

            return groupResult;
        }
    }
}
