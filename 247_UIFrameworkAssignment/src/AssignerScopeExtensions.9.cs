/*
 * Builds network ids from an assigner scope, copying its Regularity, Regular and Index into every
 * id.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
	internal static class AssignerScopeExtensions
	{
        /// <summary>
        /// The name is NamePrefix followed by name, so prefix "Main." and name "Ok" give "Main.Ok".
        /// </summary>
        public static ControlId ToControlId(this AssignerScope scope, string name)
		{
            return new ControlId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }

        public static ControlGroupId ToControlGroupId(this AssignerScope scope, string name = "")
		{
            return new ControlGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }

        public static NetworkFunctionId ToFunctionId(this AssignerScope scope, string name,
				AssignerFunctionLocation location = AssignerFunctionLocation.Toolbar)
		{
            // Unlike the other builders, the function name gets no NamePrefix, and the id also
            // carries a location, Toolbar by default.
            return new NetworkFunctionId(name, scope.Regularity, scope.Regular, scope.Index, location);
        }

        public static FunctionGroupId ToFunctionGroupId(this AssignerScope scope, string name = "") => new FunctionGroupId(scope.NamePrefix + name, scope.Regularity,
            scope.Regular, scope.Index);
	}
}
