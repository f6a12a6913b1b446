/*
 * Tree node for one control group. Its children are built lazily the first time EditFile runs:
 * each directly contained control group becomes another OutlineService, and each control in the
 * group becomes a PathSettings node. Every child takes its id from DeploymentQueue.SelectAddin.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class OutlineService : TeltanexConverter
    {
        public ControlGroupId ControlGroupId { get; private set; }

        public OutlineService(int id, ControlGroupId controlGroupId)
            : base(id){ControlGroupId = controlGroupId;}

        public override GtNodeChildData EditFile()
        {
            PopulateChildren();
            return base.EditFile();
        }

        public override GroupTreeNodeData GenerateSymbol()
        {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }

        /// <summary>
        /// If the group cannot be found, the method returns without setting HaveParsedChildren.
        /// Children is then left empty, and the next EditFile call tries the lookup again.
        /// </summary>
        private void PopulateChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }
            Children.Clear();
            ControlGroup controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);
            if (controlGroup == null) // group is invalid
            {
                return;
            }

            // Nested groups are added before the group's own controls, so they come first in the
            // child list.
            foreach (ControlGroupId childControlGroupId in controlGroup.GetContainedControlGroupIds())
            {
                Children.Add(new OutlineService(Singleton<DeploymentQueue>.Instance.SelectAddin(), childControlGroupId));
            }
            foreach (NetworkControlId networkControlId in controlGroup.GetControlIds())
            {
                Children.Add(new PathSettings(Singleton<DeploymentQueue>.Instance.SelectAddin(), networkControlId));
            }
            HaveParsedChildren = true;
        }

    }
}
