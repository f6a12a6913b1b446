/*
 * Represents one control group in the tree. On deployment, ParseChildren looks the group up
 * through the GroupManager singleton and adds a ConditionScope for each contained control group,
 * then a BookmarkOptions for each control id. Nested groups therefore come before controls, and
 * the tree recurses through ConditionScope.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class ConditionScope : SolutionEventArgs
    {
        public ConditionScope(int id, ControlGroupId controlGroupId) : base(id)
        {
            ControlGroupId = controlGroupId;
        }

        #region Overrides
        public override GtNodeChildData DeploySolution()
        {
            ParseChildren();
            return base.DeploySolution();
        }
        #endregion
        #region Public properties
        public ControlGroupId ControlGroupId { get; private set; }
        #endregion

        #region Overrides
        public override GroupTreeNodeData ConnectConfig()
        {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }
        #endregion

        #region Private methods

        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            // Remove the dummy child
            Children.Clear();

            ControlGroup c = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);
            // If the group is not found, the child list stays empty and HaveParsedChildren stays
            // false, so the lookup is repeated on the next deployment.
            if (c == null)
            {
                return;
            }

            foreach (ControlGroupId groupId in c.GetContainedControlGroupIds())
            {
                Children.Add(new ConditionScope(Singleton<GroupDebugger>.Instance.LoadMethod(), groupId));
            }

            foreach (NetworkControlId controlId in c.GetControlIds())
            {
                Children.Add(new BookmarkOptions(Singleton<GroupDebugger>.Instance.LoadMethod(), controlId));
            }

            // Clean up
            HaveParsedChildren = true;
        }
        #endregion
    }
}
