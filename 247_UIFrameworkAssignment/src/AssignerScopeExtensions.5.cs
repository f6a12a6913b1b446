/*
 * Builds control, control group, function and function group identifiers from an assigner scope,
 * copying the scope's Regularity, Regular and Index into each new identifier.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
	internal static class AssignerScopeExtensions
	{
		public static ControlId CreateControlId(this AssignerScope scope, string name)
		{
			return new ControlId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
		}

		public static ControlGroupId CreateControlGroupId(this AssignerScope scope, string name = "")
		{
			return new ControlGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
		}

		/// <summary>
		/// The name is passed without the scope's NamePrefix, and the location defaults to CSharp.
		/// </summary>
		public static NetworkFunctionId CreateFunctionId(this AssignerScope scope, string name, AssignerFunctionLocation location = AssignerFunctionLocation.CSharp)
		{
			return new NetworkFunctionId(name, scope.Regularity, scope.Regular, scope.Index, location);
		}

		public static FunctionGroupId CreateFunctionGroupId(this AssignerScope scope, string name = "")
		{
			return new FunctionGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
		}
	}
}
