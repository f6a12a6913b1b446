/*
 * Turns one control group into a tree node whose children are built on first request. The group is
 * looked up through the GroupManager singleton. Each contained control group becomes a nested
 * ActivatorQueue, and each control becomes a TextFileTree leaf. SortPartition builds the children
 * before calling the base class, and ReducePlugin describes the node by its Guid and group id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
namespace PRIRORA.AssignerGroups
{
    internal class ActivatorQueue : StubDesigner
    {
        private ControlGroupId controlGroupId;

        public ActivatorQueue (int nodeId, ControlGroupId controlGroupId) : base (nodeId)
        {
            ControlGroupId = controlGroupId;
        }

        public ControlGroupId ControlGroupId
        {
            get { return controlGroupId; }
            private set { controlGroupId = value; }
        }

        public override GtNodeChildData SortPartition ()
        {
            ParseChildren ();
            return base.SortPartition ();
        }

        public override GroupTreeNodeData ReducePlugin ()
        {
            return new GtContGroupSimpleNodeData (Guid, ControlGroupId);
        }

        private void ParseChildren ()
        {
            // Children are built once, and later calls reuse them.
            if (HaveParsedChildren)
                return;

            Children.Clear();

            ControlGroup controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);
            // If the group is not found, Children stays empty and HaveParsedChildren stays false,
            // so the next call looks the group up again.
            if (controlGroup == null) return;
            foreach (ControlGroupId containedControlGroup in controlGroup.GetContainedControlGroupIds ())
                Children.Add (new ActivatorQueue (Singleton<DialogFactory>.Instance.ExtractMenu (), containedControlGroup));
            foreach (NetworkControlId networkControlId in controlGroup.GetControlIds ())
                Children.Add (new TextFileTree (Singleton<DialogFactory>.Instance.ExtractMenu (), networkControlId));

            HaveParsedChildren = true;
        }
    }
}
