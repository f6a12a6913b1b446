namespace UIFramework.Assignment {
    using System;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Methods used to retrieve PRIRORA.NetworkTypes objects from an Assigner object.
    /// </summary>
    internal static class AssignerScopeExtensions {
        /// <summary>
        /// Returns an PRIRORA.NetworkTypes.ControlId object from an Assigner object.
        /// </summary>
        /// <param name="scope">Assigner scope supplying the name prefix and position.</param>
        /// <param name="nameSuffix">String to append to the Assigner's current NamePrefix.</param>
        public static ControlId GetControlId(this AssignerScope scope, string nameSuffix) {
            // The name is plain concatenation of NamePrefix and nameSuffix, so a prefix "Main" and
            // suffix "Ok" give "MainOk"; the position values Regularity, Regular and Index are
            // copied unchanged from the scope.
            return new ControlId(scope.NamePrefix + nameSuffix, scope.Regularity, scope.Regular, scope.Index);
        }

        /// <summary>
        /// Returns an PRIRORA.NetworkTypes.ControlGroupId object from an Assigner object.
        /// </summary>
        /// <param name="scope">Assigner scope supplying the name prefix and position.</param>
        /// <param name="nameSuffix">Optional string to append to the Assigner's current NamePrefix.</param>
        public static ControlGroupId GetControlGroupId(this AssignerScope scope, string nameSuffix = "") {
            // With the default empty suffix the group takes the scope's NamePrefix alone as its
            // name, so two groups built this way from the same scope get equal names.
            return new ControlGroupId(scope.NamePrefix + nameSuffix, scope.Regularity, scope.Regular, scope.Index);
        }

        /// <summary>
        /// Returns an PRIRORA.NetworkTypes.NetworkFunctionId object from an Assigner object.
        /// </summary>
        /// <param name="scope">Assigner scope supplying the position.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="location">Location of the function relative to the assignee.</param>
        public static NetworkFunctionId GetNetworkFunctionId(this AssignerScope scope, string functionName, AssignerFunctionLocation location = AssignerFunctionLocation.AfterAssignee) {
            // Unlike the other builders, NamePrefix is not used here: the function name is taken
            // as given and only the scope's position is added.
            return new NetworkFunctionId(functionName, scope.Regularity, scope.Regular, scope.Index, location);
        }

        /// <summary>
        /// Returns an PRIRORA.NetworkTypes.FunctionGroupId object from an Assigner object
        /// </summary>
        /// <param name="scope">Assigner scope supplying the name prefix and position.</param>
        /// <param name="nameSuffix">Optional string to append to the Assigner's current NamePrefix.</param>
        public static FunctionGroupId GetFunctionGroupId(this AssignerScope scope, string nameSuffix = "") {
            // Built the same way as the control group id, so a control group and a function group
            // from one scope and suffix carry the same name and position.
            return new FunctionGroupId(scope.NamePrefix + nameSuffix, scope.Regularity, scope.Regular, scope.Index);
        }
    }
}
