using System.Collections.Generic;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
	// Class that handles an item that the Project Client has registered with
	// it.
	internal class ToolbarDesigner
	{
		// Item that we contain
		private IProjectItem item;

		public ToolbarDesigner(IProjectItem item)
		{
			Item = item;
		}

		public IProjectItem Item
		{
			get { return item; }
			private set { item = value; }
		}

		public virtual IProjectItem SortPlugin(string name)
		{
			// Compares with ordinal case-sensitive equality; only an exact match returns the item.
			if (Item.Name() != name) return null;
			return Item;
		}

		// Hand the requested item's status back to that
		// Project to handle
		public virtual IEnumerable<ProjectItemStatusData> UncheckAction()
		{
			var returnValue = new List<ProjectItemStatusData>();
			// Always holds one entry with the default item type; subclasses can override to report
			// more.
			returnValue.Add(ExitXmlFile(Item, default(ProjectItemType)));
			return returnValue;
		}

		// Common way for return data to be created by the class
		protected ProjectItemStatusData ExitXmlFile(IProjectItem projectItem, ProjectItemType itemType)
		{
			// The first field is always an empty string; the status comes from the item's unsaved
			// flag when this is called.
			return new ProjectItemStatusData(
				"",
				projectItem.Name(),
				itemType,
				projectItem.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.Unmodified);
		}
	}
}
