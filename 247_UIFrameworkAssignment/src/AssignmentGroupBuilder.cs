/*
 * Copies an assignment node tree into parallel ControlGroup and FunctionGroup trees, starting from
 * a group node's children. Each control node adds one control and one function entry to the
 * current pair of groups. Each group node creates a new child pair, attaches it to the current
 * pair, then recurses into its own children. A node that is neither kind is skipped.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal static class AssignmentGroupBuilder
    {
        public static void AddChildrenTo(this AssignmentGroupNode group, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            foreach (var child in group.Children)
            {
                AddTo(child, controlGroup, functionGroup);
            }
        }

        private static void AddTo(this AssignmentNode node, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            var controlNode = node as AssignmentControlNode;
            if (controlNode != null)
            {
                AddTo(controlNode, controlGroup, functionGroup);
            }
            else
            {
                var groupNode = node as AssignmentGroupNode;
                if (groupNode != null)
                {
                    AddTo(groupNode, controlGroup, functionGroup);
                }
            }
        }

        private static void AddTo(this AssignmentControlNode node, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            controlGroup.AddControl(node.ControlId, AssignerControlLocation.BeforeEveryAccess);
            // A missing function id is replaced by GroupBuilder.NoFunctionId, so every control
            // added here also gets a function entry.
            functionGroup.AddFunction(node.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void AddTo(this AssignmentGroupNode node, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            // The ids are read through the node's properties, which throw ObjectDisposedException
            // if the node has already been disposed.
            var childControlGroup = new ControlGroup(node.ControlGroupId);
            var childFunctionGroup = new FunctionGroup(node.FunctionGroupId);
            controlGroup.AddControlGroup(childControlGroup);
            functionGroup.AddFunctionGroup(childFunctionGroup, null);
            // The recursion passes the new child groups, so deeper nodes are added inside them
            // rather than to the parent pair.
            AddChildrenTo(node, childControlGroup, childFunctionGroup);
        }
    }
}
