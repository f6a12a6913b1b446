/*
 * An LED switch for one soft key, identified by a group id and an index, that exposes a display
 * name and an index label. HandlePrepare stores the longest legend and clears the name when output
 * is invalid. HandleDisplay calls UpdateDisplay, which picks the name from the renamed slot, the
 * stored legend, or a context prefix plus legend.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.SoftKeys;

namespace PRIRORA.SmallScreen.Data
{
    public class SoftKeyLedSwitchAssignerControlViewModel : LedSwitchAssignerControlViewModel
    {
        private SoftKeyGroupId groupId;
        private int index;
        private string lastLegend;
        private string displayName;
        private string displayIndex;

        public SoftKeyLedSwitchAssignerControlViewModel(SoftKeyGroupId group, int index)
        {
            groupId = group;
            this.index = index;
        }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (value == displayName)
                {
                    return;
                }
                displayName = value;
                OnPropertyChanged("DisplayName");
                // DisplayIndex is recomputed from group and index only when the name actually
                // changes, since the early return above skips this line otherwise.
                DisplayIndex = SoftKeyGroupIdUtils.GetDisplayNameForIndex(groupId, index);
            }
        }

        public string DisplayIndex
        {
            get { return displayIndex; }
            set
            {
                if (value == displayIndex)
                {
                    return;
                }
                displayIndex = value;
                OnPropertyChanged("DisplayIndex");
            }
        }

        protected override void HandlePrepare(PrepareEventArgs e)
        {
            // Stored so a later UpdateDisplay can use it without prepare arguments.
            lastLegend = e.LongestLegend();
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                DisplayName = string.Empty;
            }
        }

        public void UpdateDisplay()
        {
            // With invalid output the current name is kept as it is.
            if (OutputValid != OutputValidity.OutputValid)
            {
                return;
            }
            string renamedFunctionSlot = SlaveSoftKeyFunctionGroups.TheInstance.GetRenamedFunctionSlot(groupId, index);
            if (renamedFunctionSlot != "")
            {
                DisplayName = renamedFunctionSlot;
                return;
            }
            NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem functionInfo = SlaveSoftKeyFunctionGroups.TheInstance.GetFunctionInfo(groupId, index);
            // A null entry or an empty context falls back to the bare legend; otherwise context
            // "A" and legend "B" give "A B".
            if (functionInfo == null || functionInfo.ContextDisplay == "")
            {
                DisplayName = lastLegend;
                return;
            }
            DisplayName = functionInfo.ContextDisplay + " " + lastLegend;
        }

        protected override void HandleDisplay(ValueEventArgs args)
        {
            UpdateDisplay();
        }
    }
}
