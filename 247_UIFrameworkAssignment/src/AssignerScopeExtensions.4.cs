/*
 * Builds control, control-group, function and function-group identifiers from an assigner scope,
 * copying the scope's Regularity, Regular and Index into each.
 */
using PRIRORA.NetworkTypes;

using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
    internal static class AssignerScopeExtensions
    {
        public static ControlId CreateControlId(this AssignerScope scope, string name)
        {
            // The id name is the scope prefix followed by the given name, so prefix "Main." and
            // name "Ok" give "Main.Ok".
            return new ControlId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }

        public static ControlGroupId CreateControlGroupId(this AssignerScope scope, string name = "")
        {
            return new ControlGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }

        public static NetworkFunctionId CreateFunctionId(this AssignerScope scope, string name, AssignerFunctionLocation location = AssignerFunctionLocation.Tool)
        {
            // Unlike the other three, the function name is used without the scope prefix.
            return new NetworkFunctionId(name, scope.Regularity, scope.Regular, scope.Index, location);
        }

        public static FunctionGroupId CreateFunctionGroupId(this AssignerScope scope, string name = "")
        {
            // With the default empty name, the group is named by the scope prefix alone.
            return new FunctionGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }
    }
}
