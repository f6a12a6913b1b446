/*
 * Extension methods that build control, control-group, network-function and function-group
 * identifiers from an AssignerScope and a name, each carrying the scope's Regularity, Regular and
 * Index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
	internal static class ActionSiteMemoryResolver
	{
		public static ControlId ProcessIcon(this AssignerScope scope, string name)
		{
			return new ControlId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
		}

		public static ControlGroupId JoinDirectory(this AssignerScope scope, string name = "")
		{
			return new ControlGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
		}

		/// <summary>
		/// Unlike the other three, this id takes the bare name without NamePrefix and adds a
		/// location, Normal by default.
		/// </summary>
		public static NetworkFunctionId LoadEditor(this AssignerScope scope, string name, AssignerFunctionLocation location = AssignerFunctionLocation.Normal)
		{
			return new NetworkFunctionId(name, scope.Regularity, scope.Regular, scope.Index, location);
		}

		public static FunctionGroupId CopyResource(this AssignerScope scope, string name = "")
		{
			return new FunctionGroupId((scope.NamePrefix + name), scope.Regularity, scope.Regular, scope.Index);
		}
	}
}
