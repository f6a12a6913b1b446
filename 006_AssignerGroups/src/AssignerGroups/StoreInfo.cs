/*
 * A tree node for one control group whose children are built lazily when AddDeployment runs.
 * ParseChildren looks the group up in the GroupManager singleton. It then adds a StoreInfo for
 * each contained group followed by a NodeConverter for each control, so nested groups come before
 * controls.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class StoreInfo : OptionsScope
    {
        private ControlGroupId controlGroupId;

        public ControlGroupId ControlGroupId
        {
            get
            {
                return controlGroupId;
            }
            private set
            {
                controlGroupId = value;
            }
        }

        public StoreInfo(int guid, ControlGroupId controlGroupId)
            : base(guid)
        {
            ControlGroupId = controlGroupId;
        }

        public override GtNodeChildData AddDeployment()
        {
            ParseChildren();
            return base.AddDeployment();
        }

        public override GroupTreeNodeData FindDrive()
        {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }

        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }
            // Clearing first ensures that a retry after a failed lookup starts from an empty list.
            Children.Clear();
            ControlGroup controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);
            // An unknown group leaves Children empty and HaveParsedChildren unset, so the next
            // AddDeployment looks the group up again.
            if (controlGroup == null)
            {
                return;
            }
            foreach (ControlGroupId containedControlGroupId in controlGroup.GetContainedControlGroupIds())
            {
                // Nesting recurses lazily: each child StoreInfo expands its own group only when
                // its own AddDeployment runs.
                Children.Add(new StoreInfo(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), containedControlGroupId));
            }
            foreach (NetworkControlId controlId in controlGroup.GetControlIds())
            {
                Children.Add(new NodeConverter(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), controlId));
            }
            HaveParsedChildren = true;
        }
    }
}
