/*
 * Copies a tree of assignment nodes into matching control and function groups. Populate hands each
 * direct child of a group node to AddTo, which picks an overload by runtime type. A control node
 * adds one control and one function entry, while a group node creates a nested pair of groups and
 * recurses through Populate.
 */
namespace UIFramework.Assignment
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;

    internal static class AssignmentNodeExtensions
    {
        public static void Populate(
            this ControlGroupNode node,
            ControlGroup                  controlGroup,
            FunctionGroup                 functionGroup)
        {
            foreach (AssignmentNode child in node.Children)
            {
                child.AddTo(controlGroup, functionGroup);
            }
        }

        private static void AddTo(
            this AssignmentNode node,
            ControlGroup                  controlGroup,
            FunctionGroup                 functionGroup)
        {
            // Nodes that are neither control nor group nodes match no case and add nothing.
            switch (node)
            {
                case ControlNode c:
                    c.AddTo(controlGroup, functionGroup);
                    break;
                case ControlGroupNode cgh:
                    cgh.AddTo(controlGroup, functionGroup);
                    break;
            }
        }

        private static void AddTo(
            this ControlNode node,
            ControlGroup                  controlGroup,
            FunctionGroup                 functionGroup)
        {
            controlGroup.AddControl(node.ControlId);
            // The placeholder stands in when the node has no function, so each control still gets
            // one function entry and both groups grow in step.
            functionGroup.AddFunction(node.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void AddTo(
            this ControlGroupNode node,
            ControlGroup                  parentControlGroup,
            FunctionGroup                 parentFunctionGroup)
        {
            var controlGroup  = new ControlGroup(node.ControlGroupId);
            var functionGroup = new FunctionGroup(node.FunctionGroupId);
            parentControlGroup.AddControlGroup(controlGroup);
            // The new groups are attached to their parents before being filled by the recursive
            // call.
            parentFunctionGroup.AddFunctionGroup(functionGroup);

            node.Populate(controlGroup, functionGroup);
        }
    }
}
