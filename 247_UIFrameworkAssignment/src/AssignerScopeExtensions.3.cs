using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Linq;

namespace UIFramework.Assignment {
    /// <summary>
    /// Static class for extension methods of AssignerScope.
    /// </summary>
    internal static class AssignerScopeExtensions {
        /// <summary>
        /// Create a control id within the current name prefix.
        /// </summary>
        /// <param name="name">The name appended to the scope's name prefix.</param>
        public static ControlId CreateControlId(this AssignerScope scope, string name)
            => new ControlId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);

        /// <summary>
        /// Create a control group id within the current name prefix.
        /// </summary>
        /// <param name="name">The name appended to the scope's name prefix.</param>
        public static ControlGroupId CreateControlGroupId(this AssignerScope scope, string name = "")
        => new ControlGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);

        /// <summary>
        /// Create a function.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="location">Used to set the function to be either local or global.</param>
        public static NetworkFunctionId CreateFunctionId(this AssignerScope scope, string name, AssignerFunctionLocation location = AssignerFunctionLocation.Auto)
            => new NetworkFunctionId(name, scope.Regularity, scope.Regular, scope.Index, location);

        /// <summary>
        /// Create a function group id within the current name prefix.
        /// </summary>
        /// <param name="name">The name appended to the scope's name prefix.</param>
        public static FunctionGroupId CreateFunctionGroupId(this AssignerScope scope, string name = "")
        => new FunctionGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
    }
}
