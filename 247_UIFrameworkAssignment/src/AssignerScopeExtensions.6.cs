/*
 * Builds the identifiers of controls, functions and their groups from an assigner scope, copying
 * its Regularity, Regular and Index into each one.
 */
namespace UIFramework.Assignment
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    internal static class AssignerScopeExtensions
    {
        public static ControlId CreateControlId(
            this AssignerScope     scope,
            string?           name)
        {
            // The scope's name prefix goes in front of the name, and a null name adds nothing to
            // the concatenation, so the id then carries the prefix alone.
            return new(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }

        public static ControlGroupId CreateControlGroupId(
            this AssignerScope     scope,
            string?           name = "")
        {
            return new(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }

        public static NetworkFunctionId CreateFunctionId(
            this AssignerScope        scope,
            string?              name,
            AssignerFunctionLocation   location = AssignerFunctionLocation.Bottom)
        {
            // Unlike the other ids, the name is passed without the scope's prefix, along with the
            // chosen location.
            return new(name, scope.Regularity, scope.Regular, scope.Index, location);
        }

        public static FunctionGroupId CreateFunctionGroupId(
            this AssignerScope     scope,
            string?           name = "")
        {
            return new(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }
    }
}
