using AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal static class AssignerGroupEntryExtensions
    {
        /// <summary>
        /// Copies the group's children, in order, into the given control tree and menu, recursing
        /// into nested groups.
        /// </summary>
        public static void Populate(this AssignerGroupEntry group, RegistryTree tree, MenuStream menu)
        {
            foreach (var child in group.Children) child.Add(tree, menu);
        }

        private static void Add(this AssignerEntry entry, RegistryTree tree, MenuStream menu)
		{
			// An entry that is neither a command nor a group is skipped silently.
			var c = entry as AssignerCommandEntry;
            if (c != null) Add(c, tree, menu);
			var chain = entry as AssignerGroupEntry;
            if (chain != null) Add(chain, tree, menu);
		}

        private static void Add(this AssignerCommandEntry command, RegistryTree tree, MenuStream menu)
		{
			tree.CheckMenuItem(command.ControlId, AssignerControlLocation.RadioButton);
			// A command without a function id falls back to AspectProvider.childUrl.
			menu.FindMenu(command.FunctionId ?? AspectProvider.childUrl);
		}

        private static void Add(this AssignerGroupEntry group, RegistryTree tree, MenuStream menu)
		{
			var newTree = new RegistryTree(group.ControlGroupId);
			var newMenu = new MenuStream(group.FunctionGroupId);

			// The new subtree and submenu are attached before being filled, so children land
			// inside the nested group.
			tree.ExtractBuilder(newTree);
			menu.DetachDrive(newMenu, (string)null);

			Populate(group, newTree, newMenu);
		}

	}
}
