/*
 * Represents one control group as a tree node whose children are built lazily when the node is
 * first deployed. Each contained control group becomes a nested ConfigContext and each control
 * becomes a DockingPaneStream leaf, and both kinds get fresh ids from the GroupDebugger singleton.
 * EditSymbol describes the node by its Guid and ControlGroupId only.
 */
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger
{
    class ConfigContext : ToolboxProvider
    {

        public ConfigContext(int id, ControlGroupId controlGroupId)
            : base(id)
        {
            ControlGroupId = controlGroupId;
        }

        public ControlGroupId ControlGroupId { get; private set; }

        public override GtNodeChildData DeploySymbol()
        {
            ParseChildren();
            return base.DeploySymbol();
        }

        public override GroupTreeNodeData EditSymbol()
        {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }

        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            Children.Clear();

            ControlGroup group = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);

            // Children were already cleared, so a group that cannot be found leaves the node
            // empty. Because the flag stays unset, the lookup is tried again on the next
            // DeploySymbol.
            if (group == null)
            {
                return;
            }

            // Nested groups are added before controls, so they come first in the child order.
            foreach (ControlGroupId id in group.GetContainedControlGroupIds())
            {
                Children.Add(new ConfigContext(Singleton<GroupDebugger>.Instance.GetNextGuid(), id));
            }

            foreach (ControlId id in group.GetControlIds())
            {
                Children.Add(
                    new DockingPaneStream(
                        Singleton<GroupDebugger>.Instance.GetNextGuid(),
                        new NetworkControlId(id, null)));
            }

            HaveParsedChildren = true;
        }

    }
}
