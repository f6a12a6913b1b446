/*
 * Contract for the client side of project handling. IProjectItem instances are registered with a
 * default serialization scheme and can be given DataContract-LZ4 or protobuf serializers. After
 * that, they are addressed by name to save to bytes, load from bytes, check data versions, clear
 * and shut down. Readiness is a flag with a change event. Command mode changes are passed in and
 * raised out as an event. Indexed items have their own add, remove and serializer setup methods.
 */
using System;
using System.Collections.Generic;
using ProtoBuf.Meta;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

// ReSharper disable InconsistentNaming

namespace PRIRORA.ProjectLib.Interfaces
{
    public interface IProjectClient
    {
        bool ReadyForLoadOrSave { get; }

        event EventHandler                   ReadyStateChanged;
        event EventHandler<CommandModeChangedEventArgs> CommandModeChanged;

        void SetReadyForLoadOrSave();

        void AddProjectItem(IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme, bool datalessItem = false);

        /// <summary>
        ///   An 'Indexed' project item is:
        ///   1) Not initialised at client startup
        ///   2) Not 'ready' until it is marked explicitly so using SetReadyForLoadOrSave() like a 'normal' project item
        ///   3) Requires an external signal to add/remove instances, via RequestAddIndexedProjectItem() and
        ///      RequestRemoveIndexedProjectItem()
        ///   4) Client prefixes the item name with the item type name
        /// </summary>
        void RequestAddIndexedProjectItem(IProjectItem indexedItem);
        void RequestRemoveIndexedProjectItem(IProjectItem indexedItem);

        /// <summary>
        /// knownTypes lists the extra types the data contract serializer must accept beyond the
        /// declared ones; the resolver is optional and defaults to null.
        /// </summary>
        void AddDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes,
                                             DataContractResolver dataContractResolver = null);

        /// <summary>
        /// typeData is a protobuf-net RuntimeTypeModel that describes how the item's data types are
        /// encoded.
        /// </summary>
        void AddProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData);

        /// <summary>
        /// Indexed items get their own scheme and serializer setters, matching AddProjectItem's
        /// scheme argument and the two Add...Serialization methods above.
        /// </summary>
        void SetIndexedItemDefaultSerializationScheme(IProjectItem item, MementoSerializationScheme scheme);
        void AddIndexedItemDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes,
                                                        DataContractResolver dataContractResolver = null);

        void AddIndexedItemProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData);

        IEnumerable<string>           GetPermanentProjectItemsNames();
        IEnumerable<ItemStatusData>   GetAllProjectItemsStatus(bool mergeRequests);

        bool  GetUnsavedStatus(string projectItemName);
        void  ClearUnsavedStatusFlag(string projectItemName);

        /// <summary>
        /// From here on, operations identify an item by its name string instead of an IProjectItem
        /// reference.
        /// </summary>
        byte[] SaveProjectItem(string projectItemName, SaveRequestDataMode saveMode);
        void   LoadProjectItem(string projectItemName, byte[] dataBytes);
        void   CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes);
        void   WaitForLoadCompletion(string projectItemName);
        void   ClearProjectItem(string projectItemName);
        void   SafeShutdownProjectItem(string projectItemName);
        void   WaitForSafeShutdownCompletion(string projectItemName);

        void                 NotifyCommandModeChange(CommandMode newMode);
        void                 RegisterItemSerializationSchemeCallback(IProjectItem item, SerializationSchemeDelegate callback);

        void SetInteractiveGcMode();
        void SetLowLatencyGcMode();

        bool WaitForInitialClientRestore(TimeSpan maxWaitTime);
    }
}
