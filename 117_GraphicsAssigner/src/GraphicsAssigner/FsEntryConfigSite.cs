/*
 * Ties one file-browser entry to its owning group: it builds the entry's select control and
 * display function, passes prepare data from the control to the display, and routes switch presses
 * to the group's manager. When the control reports a lit state and the manager is editing a text
 * file, the entry's index is pushed to the manager's selected-index function. Entries sort by
 * their group's open condition, then by entry index.
 */
using System;

namespace GraphicsAssigner
{
    using PRIRORA.NetworkTypes;


    internal class FsEntryConfigSite : IComparable<FsEntryConfigSite>
    {
        public FsEntryConfigSite(FunctionId functionId, int groupIndex, StubSiteOutlineAttribute group)
        {
            this.group = group;

            // The entry index is the function's regular minus the first regular of this group's
            // block; for example, if ToIndex gives 2, pcIx is 2 * 12 + 1 = 25, and a regular of 27
            // yields entry index 2.
            int pcIx = AssignerRegularityHelper.ToIndex (AssignerRegularity.SpecialGroupOutput, groupIndex)
                    * 12
                    + 1;

            this.entryIndex = functionId.Regular - pcIx;
            this.selectControl = new SelectPreMonCtrl(functionId, this);
            this.display = new FsEntryDisplayFunction(functionId, this);
        }  // FsEntryConfigSite ()


        public StubSiteOutlineAttribute Group
        {
            get { return group; }
        }  // Group


        public SelectPreMonCtrl SelectControl
        {
            get { return selectControl; }
        }

        public bool IsOn
        {
            get { return selectControl.IsOn; }
        }

        public void ConfigurePrepare(PrepareEventArgs args)
        {
            display.ConfigurePrepare (args);
        }  // ConfigurePrepare()

        public void DisplayResolved(ValueEventArgs args)
        {
            display.SendToDisplays (args);  // tell display
            if (Group.Manager.EditTextFile && IsOn)
                Group.Manager.SelectedIndexFunction.SelectedIndex = entryIndex;
        }  // DisplayResolved()

        public void SelectSwitch(ValueEventArgs args)
        {
            SwitchValueEventArgs switchArgs = args as SwitchValueEventArgs;

            if (switchArgs != null)
            {
                Group.Manager.SelectAddin (this, switchArgs);
            }
        }  // SelectSwitch()

        public void SendToSelectControl(SwitchValueEventArgs args)
        {
            selectControl?.Send (args);
        }


        /// <summary>
        /// Orders by the owning group's open condition first and uses the entry index only to break
        /// ties.
        /// </summary>
        public int CompareTo(FsEntryConfigSite b)
        {
            int ix = Group.OpenCondition.CompareTo (b.Group.OpenCondition);
            if (ix == 0)
                return entryIndex.CompareTo (b.entryIndex);

            return ix;
        }

        private readonly int entryIndex;                      // My index for pc FS entry.

        private readonly FsEntryDisplayFunction display;  // My display.

        private readonly SelectPreMonCtrl selectControl;  // My pre-assign control.

        private readonly StubSiteOutlineAttribute group;      // The Group who owns this pc file browser
    }  // class FsEntryConfigSite
}  // namespace GraphicsAssigner
