/*
 * Holds one project item with its serializer list, default serialization scheme and scheme
 * callback. FindItem matches only this item's own name and GetItemStatus reports it as one Binder
 * entry; subclasses override both to cover child items.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace Project
{
	internal class ItemData
	{
		private IProjectItem item;

		private List<IMementoSerializer> serializers;

		private MementoSerializationScheme defaultSerializationScheme;

		private SerializationSchemeDelegate serializationSchemeCallback;

		/// <summary>
		/// Starts false and is not read anywhere in this class.
		/// </summary>
		private bool datalessItem;

		public IProjectItem Item
		{
			get
			{
				return item;
			}
			private set
			{
				item = value;
			}
		}

		public List<IMementoSerializer> Serializers
		{
			get
			{
				return serializers;
			}
			set
			{
				serializers = value;
			}
		}

		public MementoSerializationScheme DefaultSerializationScheme
		{
			get
			{
				return defaultSerializationScheme;
			}
			set
			{
				defaultSerializationScheme = value;
			}
		}

		public SerializationSchemeDelegate SerializationSchemeCallback
		{
			get
			{
				return serializationSchemeCallback;
			}
			set
			{
				serializationSchemeCallback = value;
			}
		}

		public bool DatalessItem
		{
			get
			{
				return datalessItem;
			}
			set
			{
				datalessItem = value;
			}
		}

		public ItemData(IProjectItem item)
		{
			Item = item;
			// Serializers starts empty, while DefaultSerializationScheme and
			// SerializationSchemeCallback keep their defaults until set.
			Serializers = new List<IMementoSerializer>();
			DatalessItem = false;
		}

		public virtual IProjectItem FindItem(string name)
		{
			// String == is an ordinal, case-sensitive comparison, so "a" does not match "A".
			if (!(Item.Name() == name))
			{
				return null;
			}
			return Item;
		}

		public virtual IEnumerable<ItemStatusData> GetItemStatus()
		{
			return new List<ItemStatusData>
			{
				CreateItemStatus(Item, ProjectItemType.Binder)
			};
		}

		/// <summary>
		/// Status is Modified when the item reports unsaved data and None otherwise; subclasses
		/// reuse this for child items.
		/// </summary>
		protected ItemStatusData CreateItemStatus(IProjectItem item, ProjectItemType itemType)
		{
			return new ItemStatusData
			{
				ClientName = "",
				ItemName = item.Name(),
				ItemType = itemType,
				ModStatus = (item.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.None)
			};
		}
	}
}
