namespace UIFramework.Assignment {
    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Methods used to convert NetworkFunctionNode branches into
    /// a corresponding PRIRORA.AssignerGroups.ControlGroup and PRIRORA.AssignerGroups.FunctionGroup.
    /// </summary>
    internal static class NetworkFunctionNodeExtensions {
        /// <summary>
        /// Converts a NetworkFunctionBranch graph into
        /// a connected ControlGroup and FunctionGroup.
        /// </summary>
        /// <param name="branch">Graph head for origin branch.</param>
        /// <param name="controlGroup">ControlGroup at base branch.</param>
        /// <param name="functionGroup">FunctionGroup at base branch.</param>
        public static void AddChildrenTo(this NetworkFunctionBranch branch, ControlGroup controlGroup, FunctionGroup functionGroup) {
            // Children are added in insertion order; nested branches become nested groups, so
            // recursion depth matches the tree depth.
            foreach(var b in branch.Children) {
                b.AddTo(controlGroup, functionGroup);
            }
        }

        private static void AddTo(this NetworkFunctionNode node, ControlGroup controlGroup, FunctionGroup functionGroup) {
            // Leaves are checked first; a node that is neither a leaf nor a branch is skipped
            // without error.
            var a = node as NetworkFunctionInfo;
            if(a != null) {
                a.AddTo(controlGroup, functionGroup);
                return;
            }
            var b = node as NetworkFunctionBranch;
            if(b != null) {
                b.AddTo(controlGroup, functionGroup);
            }
        }

        private static void AddTo(this NetworkFunctionInfo info, ControlGroup controlGroup, FunctionGroup functionGroup) {
            controlGroup.AddControl(info.ControlId, AssignerControlLocation.DuringAndAfterAssignee);
            // A leaf with no function id still adds an entry, using GroupBuilder.NoFunctionId, so
            // the function group keeps one entry for each control added.
            functionGroup.AddFunction(info.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void AddTo(this NetworkFunctionBranch branch, ControlGroup parentControlGroup, FunctionGroup parentFunctionGroup) {
            // Each branch makes a new pair of groups from its base ids and links them to the
            // parents before filling them with its own children.
            var controlGroup = new ControlGroup(branch.BaseControlGroupId);
            var functionGroup = new FunctionGroup(branch.BaseFunctionGroupId);
            parentControlGroup.AddControlGroup(controlGroup);
            parentFunctionGroup.AddFunctionGroup(functionGroup, null);
            branch.AddChildrenTo(controlGroup, functionGroup);
        }
    }
}
