/*
 * Copies a container tree into parallel ControlGroup and FunctionGroup structures. FillGroups
 * walks the children in order. An item adds its ids to the current groups, while a group node
 * creates a child group pair, attaches it, then recurses into it. Children of any other container
 * type are skipped.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
	internal static class GroupBuilderExtensions
	{
		public static void FillGroups(this ControlGroupContainer container, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			foreach (ControlContainer child in container.Children)
			{
				AddToGroups(child, controlGroup, functionGroup);
			}
		}

		private static void AddToGroups(this ControlContainer container, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			// The casts give each call a narrower static type, so it resolves to a typed overload
			// instead of recursing into this method.
			ControlItem item = container as ControlItem;
			if (item != null)
			{
				AddToGroups(item, controlGroup, functionGroup);
				return;
			}
			ControlGroupContainer group = container as ControlGroupContainer;
			if (group != null)
			{
				AddToGroups(group, controlGroup, functionGroup);
			}
		}

		private static void AddToGroups(this ControlItem item, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			controlGroup.AddControl(item.ControlId);
			// An item without a function id adds GroupBuilder.NoFunctionId, so each item adds
			// exactly one entry to each group.
			functionGroup.AddFunction(item.FunctionId ?? GroupBuilder.NoFunctionId);
		}

		private static void AddToGroups(this ControlGroupContainer group, ControlGroup controlGroup, FunctionGroup functionGroup)
		{
			// Child control groups are always created with the CSharp location.
			var childControlGroup = new ControlGroup(group.ControlGroupId, AssignerControlLocation.CSharp);
			var childFunctionGroup = new FunctionGroup(group.FunctionGroupId);

			controlGroup.AddControlGroup(childControlGroup);
			functionGroup.AddFunctionGroup(childFunctionGroup);

			group.FillGroups(childControlGroup, childFunctionGroup);
		}
	}
}
