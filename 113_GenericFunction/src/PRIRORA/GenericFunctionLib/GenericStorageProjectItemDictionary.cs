/*
 * Creates one GenericStorageProjectItem per GenericStorageProjectItemType and registers each with
 * the project client, using LZ4-compressed data-contract serialization for GenericStorageMemento.
 * Items are made either up front from the constructor's type list or on demand through
 * GetOrCreateProjectItem, and the last dictionary constructed is exposed statically.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class GenericStorageProjectItemDictionary
    {
        /// <summary>
        /// Each constructor call overwrites this, so TheItemDictionary returns the most recently
        /// created instance.
        /// </summary>
        private static GenericStorageProjectItemDictionary _thisItemDictionary;
        private static SeverityTraceSource _log = new SeverityTraceSource("GenericStorageProjectItemDictionary", System.Diagnostics.SourceLevels.Error);
        private readonly IProjectClient _theProjectClient;
        private readonly Dictionary<GenericStorageProjectItemType, GenericStorageProjectItem> _projectItemForProjectKey = new Dictionary<GenericStorageProjectItemType, GenericStorageProjectItem>();

        public GenericStorageProjectItemDictionary(IProjectClient projectClient, IEnumerable<GenericStorageProjectItemType> initialItemTypes = null)
        {
            _theProjectClient = projectClient;
            _thisItemDictionary = this;

            if (initialItemTypes != null)
            {
                foreach (var initialProjectItemType in initialItemTypes)
                {
                    RegisterNewItemTypeWithClient(initialProjectItemType);
                }
            }
        }

        public static GenericStorageProjectItemDictionary TheItemDictionary
        {
            get
            {
                return _thisItemDictionary;
            }
        }

        internal GenericStorageProjectItem GetOrCreateProjectItem(GenericStorageProjectItemType itemType)
        {
            GenericStorageProjectItem returnVal;

            // LegacyBeforeLoad is never stored in the map, so each request for it creates and
            // registers another item.
            if (!_projectItemForProjectKey.TryGetValue(itemType, out returnVal))
            {
                returnVal = RegisterNewItemTypeWithClient(itemType);
            }
            return returnVal;
        }

        private GenericStorageProjectItem RegisterNewItemTypeWithClient(GenericStorageProjectItemType itemType)
        {
            _log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RegisterNewItemTypeWithClient called with type {0}", itemType);

            var genericStorageProjectItem = new GenericStorageProjectItem(itemType);

            // The check comes before any registration, so a repeated type throws
            // InvalidOperationException without touching the client.
            if (_projectItemForProjectKey.ContainsKey(itemType))
            {
                throw new System.InvalidOperationException("Cannot register this item twice:-- " + itemType.ToString());
            }
            // A LegacyBeforeLoad item is registered with the client but is never kept in the map.
            if (itemType != GenericStorageProjectItemType.LegacyBeforeLoad)
            {
                _projectItemForProjectKey.Add(itemType, genericStorageProjectItem);
            }

            // Only the two legacy types are flagged to the client.
            var isLegacyType = itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
                               itemType == GenericStorageProjectItemType.LegacyLoadOnly;
            _theProjectClient.AddProjectItem(genericStorageProjectItem, MementoSerializationScheme.DataContractLz4, isLegacyType);
            _theProjectClient.AddDataContractLz4Serialization(genericStorageProjectItem, new List<System.Type> { typeof(GenericStorageMemento) }, new GenericStorageDataContractResolver(_log));
            return genericStorageProjectItem;
        }
    }

}
