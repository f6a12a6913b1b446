using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib{
	///<summary>Super-class for instances that have to do with storing persistent data for a whole show's file.</summary>
	public class ShowfileStorageGenericStorage:StorageGenericStorage{
		///<summary>Relates to this instance's StorageType.</summary>
		private readonly GenericStorageProjectItem m_storageItem;

		///<summary>Backing store for ClearOnly.</summary>
		private readonly bool m_clearOnly;

		///<summary>True when this item is only used for loading legacy data.</summary>
		private readonly bool m_legacyLoadOnly;

		///<summary>Ctor.</summary>
		public ShowfileStorageGenericStorage(GenericFunction genericFunction,GenericStorageProjectItemType storageType):this(genericFunction,storageType,false,false){
		}

		///<summary>Ctor.</summary>
		protected ShowfileStorageGenericStorage(GenericFunction genericFunction,GenericStorageProjectItemType storageType,bool clearOnly,bool legacyLoadOnly):base(genericFunction){
			m_clearOnly=clearOnly;
			m_legacyLoadOnly=legacyLoadOnly;
			// The storage item must already be registered for this type; otherwise construction
			// fails here.
			m_storageItem=GenericStorageProjectItemDictionary.TheItemDictionary.GetOrCreateProjectItem(storageType);
			if(m_storageItem==null){
				throw new InvalidOperationException(string.Format("NULL GenericStorageProjectItem for type \"{0}\"! This type needs to be registered during init.",storageType));
			}
			// Clear-only takes precedence over legacy-load-only, so an instance registers in
			// exactly one of the three roles.
			if(ClearOnly==true){
				m_storageItem.RegisterClearOnlyShowfileStorageGenericStorage(this);
			}else if(legacyLoadOnly==true){
				m_storageItem.RegisterLegacyLoadOnlyShowfileStorageGenericStorage(this);
			}else{
				m_storageItem.RegisterShowfileStorageGenericStorage(this);
			}
		}

		///<summary>True to only clear-out change-file-prompts without saving any data.</summary>
		public bool ClearOnly{
			get{
				return(m_clearOnly);
			}
		}

		///<summary>Is object being cleared as a result of new loaded-show data or loading a new player/show?</summary>
		public bool ShowfileClearing{get;private set;}

		public override void StoreEvent(ValueEventArgs ungroupedVal,FunctionNewValueOrigin valueOrigin){
			// Legacy-load-only instances exist only to receive loaded data and must never record
			// changes.
			if(m_legacyLoadOnly==true){throw new InvalidOperationException("Calling StoreEvent on a legacy load only item is not allowed.");}
			// Clear-only instances accept events without marking any data as unsaved.
			if(ClearOnly==false){
				m_storageItem.SetUnsavedData(GenericFunction,ungroupedVal);
			}
		}

		///<summary>Applies a new functionValue from a loaded showfile at a time when no new storeEvents will be fired into this item (i.e., user created controls over the incoming fader window don't trigger this function.)</summary>
		public void ApplyLoadedShowfileValue(ValueEventArgs loadedValue,bool clearing=false){
			// An unchanged value is skipped so no drive disconnect or change handling runs for it.
			if(!GenericFunction.CurrentUngroupedValue.Equals(loadedValue)==true){
				// The flags are only raised around the disconnect so handlers can tell loaded data
				// from user changes; an exception inside leaves them set.
				Loading=true;
				ShowfileClearing=clearing;
				GenericFunction.DisconnectDrive(loadedValue,false,FunctionNewValueOrigin.Unknown);
				ShowfileClearing=false;
				Loading=false;
			}
		}
	}
}
