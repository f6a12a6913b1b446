using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace Project
{
	/// <summary>
	/// Wraps one project item and reports its name and save state. Subclasses that hold more items
	/// override FindItem and GetItemStatuses.
	/// </summary>
	class ProjectItemHandler
	{
		/// <summary>
		/// the IProjectItem 
		/// </summary>
		public IProjectItem Item { get; private set; }

		/// <summary>
		/// the default constructor
		/// </summary>
		/// <param name="item">the item to assign the Item to</param>
		public ProjectItemHandler(IProjectItem item)
		{
			Item = item;
			Serializers = new List<IMementoSerializer>();

			DatalessItem = false;
		}

		public virtual IProjectItem FindItem(string itemName)
		{
			// Names must match exactly, with case counted; any other name gives null.
			if (Item.Name() != itemName)
			{
				return null;
			}
			return Item;
		}

		/// <summary>
		/// allows retrieval of item statuses
		/// </summary>
		/// <returns>the list of item statues</returns>
		public virtual IEnumerable<ItemStatusData> GetItemStatuses()
		{
			List<ItemStatusData> statuses = new List<ItemStatusData>();
			// The base handler always reports exactly one status, with the item type NotSet.
			statuses.Add(CreateItemStatus(Item, ProjectItemType.NotSet));
			return statuses;
		}

		/// <summary>
		/// A collection of deserializers ordered by preference
		/// </summary>
		public List<IMementoSerializer> Serializers
		{
			get;
			set;
		}

		/// <summary>
		/// the basic de-serializer to use
		/// </summary>
		public MementoSerializationScheme DefaultSerializationScheme
		{
			get;
			set;
		}

		/// <summary>
		/// allows for a custom serializer to use when blindly parsing elements
		/// </summary>
		public SerializationSchemeDelegate SerializationSchemeCallback
		{
			get;
			set;
		}

		/// <summary>
		/// a value to denote whether or not the items require storage on the server
		/// </summary>
		public bool DatalessItem
		{
			get;
			set;
		}

		/// <summary>
		/// allocate an item status for the caller to operate on
		/// </summary>
		/// <param name="item"></param>
		/// <param name="itemType"></param>
		/// <returns></returns>
		protected ItemStatusData CreateItemStatus(IProjectItem item, ProjectItemType itemType)
		{
			ItemStatusData status = new ItemStatusData();
			// The client name is left empty here; callers fill it in where they need it.
			status.ClientName = @"";
			status.ItemName = item.Name();
			status.ItemType = itemType;
			// The status holds whatever UnsavedData() returned at the moment it was built; later
			// edits do not update it.
			status.ModStatus = item.UnsavedData() ? ModificationStatus.UnsavedModifications :
															ModificationStatus.NoModifications;
			return status;
		}
	}
}
