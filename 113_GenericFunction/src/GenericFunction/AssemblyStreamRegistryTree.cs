/*
 * Builds one WindowStreamRegistryTree for each GenericStorageProjectItemType value and registers
 * each with the project client for memento and Lz4 data-contract serialization. All types except
 * LegacyBeforeLoad are kept in a dictionary that JoinAspect reads from. The constructor also
 * publishes itself as the static instance returned by DetachBookmark.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    public class AssemblyStreamRegistryTree
	{
		public AssemblyStreamRegistryTree(IProjectClient client)
		{
			// The most recently constructed tree replaces any earlier one as the shared instance.
			AssemblyStreamRegistryTree.instance = this;

			CreateProjectItems(client);
		}

		private readonly Dictionary<GenericStorageProjectItemType, WindowStreamRegistryTree> items =
			new Dictionary<GenericStorageProjectItemType, WindowStreamRegistryTree>();
		private static AssemblyStreamRegistryTree instance;

		public static AssemblyStreamRegistryTree DetachBookmark { get { return instance; } }

		internal WindowStreamRegistryTree JoinAspect(GenericStorageProjectItemType type)
		{
			// Throws KeyNotFoundException for LegacyBeforeLoad, because that type is registered
			// with the client but never added to items.
			WindowStreamRegistryTree _item = items[type];
			return _item;
		}

		private void CreateProjectItems(IProjectClient client)
		{
			// One project item per item type
			Array _names = Enum.GetValues(typeof(GenericStorageProjectItemType));
			foreach (GenericStorageProjectItemType _name in _names)
			{
				WindowStreamRegistryTree _item = new WindowStreamRegistryTree(_name);
				if (_name != GenericStorageProjectItemType.LegacyBeforeLoad)
				{
					items.Add(_name,_item);
				}
				client.AddProjectItem(_item, default(MementoSerializationScheme));
				client.AddDataContractLz4Serialization(_item, new List<Type> { typeof(GenericStorageMemento) });
			}
		}
	}
}
