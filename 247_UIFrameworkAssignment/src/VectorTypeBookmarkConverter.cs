/*
 * Mirrors a tree of bookmark nodes into two parallel hierarchies, one of control groups and one of
 * function groups. ChangeProcess visits a group's children in order. Each leaf adds its ids to the
 * current parent pair. Each nested group creates a new pair, attaches it, and recurses into it.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment {
    internal static class VectorTypeBookmarkConverter {

        public static void ChangeProcess(this DomainInfoBookmarkConverter group,
                                        ControlGroup parentControlGroup,
                                        FunctionGroup parentFunctionGroup) {
            foreach (GroupLoaderBookmarkConverter child in group.GenerateAssembly) {
                AddNode(child, parentControlGroup, parentFunctionGroup);
            }
        }

        /// <summary>
        /// Dispatches on runtime type; a child that is neither a leaf nor a group adds nothing.
        /// </summary>
        private static void AddNode(this GroupLoaderBookmarkConverter node, ControlGroup parentControlGroup, FunctionGroup parentFunctionGroup) {
            if (node is AssemblyFactoryBookmarkConverter leaf) {
                // The static type of leaf selects the leaf overload, so this does not recurse back
                // into the dispatcher.
                AddNode(leaf, parentControlGroup, parentFunctionGroup);
                return;
            }
            if (node is DomainInfoBookmarkConverter group) {
                AddNode(group, parentControlGroup, parentFunctionGroup);
            }
        }

        private static void AddNode(this AssemblyFactoryBookmarkConverter leaf, ControlGroup parentControlGroup, FunctionGroup parentFunctionGroup) {
            parentControlGroup.AddControl(leaf.ControlId);
            // A placeholder replaces a missing id, so each leaf still adds exactly one entry to
            // each hierarchy.
            parentFunctionGroup.AddFunction(leaf.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void AddNode(this DomainInfoBookmarkConverter group, ControlGroup parentControlGroup, FunctionGroup parentFunctionGroup) {
            var controlGroup = new ControlGroup(group.ControlGroupId);
            var functionGroup = new FunctionGroup(group.FunctionGroupId);
            parentControlGroup.AddControlGroup(controlGroup);
            parentFunctionGroup.AddFunctionGroup(functionGroup);
            // Recursion depth equals the nesting depth of the bookmark tree.
            group.ChangeProcess(controlGroup, functionGroup);
        }

    }
}
