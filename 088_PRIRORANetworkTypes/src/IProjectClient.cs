using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes
{
	/// <summary> This is the interface used by the Project Dll ("Host") to manage Projects Items ("Clients")
	/// There are two distinct classes of Project Items:
	///   - Regular Project Items are always expected to have unique permanent names and the Host maintains
	///     a name->item lookup map.
	///     These items are added using AddClientItem<TClient>(...) method.
	///   - Indexed Project Items form a sparse map, not are not expected to have unique names.
	///     They are driven by adding and removing items from the Host collection, building a list
	///     of created names as it does so, saving this index set information as a separate regular item
	///     named index_<TClient>, and then saving each individual item with a unique name, using
	///     index_<TClient>_count+2 as its index set number.
	///     Use of the combo-index "index_<TClient>_count+2" allows item numbers of 1 to 99 to be backwards 
	///     compatible with the old project format.
	///     Callers make index item Add/Remove requests via IProjectClient
	///       These requests are forwarded to the Host unless the Client has instead provided a lambda-capture function
	///       to handle the request directly.
	///     Indexed items are added using AddIndexedClientItem<TClient>(...) method.
	///     Indexed items are identified via IIndexProjectItem interface, which returns both the name and index strings.
	///     Upon completion of the load of an indexed item, the item should call the AddIndexedProjectItem() on itself
	///     to notify the Host of an index set expansion.
	///     When the Host is shutting down, it will call all indexed item's RemoveIndexedProjectItem() method to
	///     tell them to remove themselves from the index set.  The item should forward those calls to IProjectClient
	/// </summary>
	public interface IProjectClient
	{
		//---------------------------------------------------------------------
		bool ReadyForLoadOrSave { get; }
		event EventHandler ReadyStateChanged;

		//---------------------------------------------------------------------
		event EventHandler<CommandModeChangedEventArgs> CommandModeChanged;	// Goes false->true when the User is either logged in, or re-entering a project
		void SetReadyForLoadOrSave();
		void AddProjectItem( IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme, Boolean datalessItem = false );
		void RequestAddIndexedProjectItem( IProjectItem indexedItem );
		void RequestRemoveIndexedProjectItem( IProjectItem indexedItem );

		//---------------------------------------------------------------------
		// Each serialization scheme type has a variety of alterations that are scheme specific.
		void AddDataContractLz4Serialization( IProjectItem item, List<Type> knownTypes, System.Runtime.Serialization.DataContractResolver dataContractResolver = null );
		void AddProtoBufSerialization( IProjectItem item, ProtoBuf.Meta.RuntimeTypeModel typeData );

		//-------------------------------------------
		void SetIndexedItemDefaultSerializationScheme( IProjectItem item, MementoSerializationScheme scheme );
		void AddIndexedItemDataContractLz4Serialization( IProjectItem item, List<Type> knownTypes, System.Runtime.Serialization.DataContractResolver dataContractResolver = null );
		void AddIndexedItemProtoBufSerialization( IProjectItem item, ProtoBuf.Meta.RuntimeTypeModel typeData );

		//---------------------------------------------------------------------
		IEnumerable<String> GetPermanentProjectItemsNames();
		IEnumerable<ItemStatusData> GetAllProjectItemsStatus( Boolean mergeRequests );
		Boolean GetUnsavedStatus( String projectItemName );
		void ClearUnsavedStatusFlag( String projectItemName );
		Byte [] SaveProjectItem( String projectItemName, SaveRequestDataMode saveMode );
		void LoadProjectItem( String projectItemName, Byte [] dataBytes );
		void CheckProjectItemDataVersion( String projectItemName, Byte [] dataBytes );
		void WaitForLoadCompletion( String projectItemName );
		void ClearProjectItem( String projectItemName );
		void SafeShutdownProjectItem( String projectItemName );
		void WaitForSafeShutdownCompletion( String projectItemName );
		void NotifyCommandModeChange( CommandMode newMode );
		void RegisterItemSerializationSchemeCallback( IProjectItem item, SerializationSchemeDelegate callback );
		void SetInteractiveGcMode();
		void SetLowLatencyGcMode();
		bool WaitForInitialClientRestore( TimeSpan maxWaitTime );
	}
}
