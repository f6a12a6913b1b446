/*
 * Copies an assigner entry tree into parallel control and function group trees. Populate walks a
 * group's children. Each command adds its control and function to the current groups. Each nested
 * group creates matching subgroups, attaches them and recurses into them, so both trees mirror the
 * entry nesting.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal static class AssignerGroupEntryExtensions
    {
        public static void Populate(this AssignerGroupEntry group, ControlGroup tree, FunctionGroup menu)
        {
            foreach (var child in group.Children) child.Add(tree, menu);
        }

        private static void Add(this AssignerEntry entry, ControlGroup tree, FunctionGroup menu)
		{
			// Entries that are neither commands nor groups add nothing.
			var c = entry as AssignerCommandEntry;
            if (c != null) Add(c, tree, menu);
			var chain = entry as AssignerGroupEntry;
            if (chain != null) Add(chain, tree, menu);
		}

        private static void Add(this AssignerCommandEntry command, ControlGroup tree, FunctionGroup menu)
		{
			tree.AddControl(command.ControlId);
			// A command without a function id falls back to GroupBuilder.NoFunctionId.
			menu.AddFunction(command.FunctionId ?? GroupBuilder.NoFunctionId);
		}

        private static void Add(this AssignerGroupEntry group, ControlGroup tree, FunctionGroup menu)
		{
			// The subgroups are attached before being filled, so they sit in their parents even
			// while still empty.
			var newTree = new ControlGroup(group.ControlGroupId);
			var newMenu = new FunctionGroup(group.FunctionGroupId);

			tree.AddControlGroup(newTree);
			menu.AddFunctionGroup(newMenu, (string)null);

			Populate(group, newTree, newMenu);
		}

	}
}
