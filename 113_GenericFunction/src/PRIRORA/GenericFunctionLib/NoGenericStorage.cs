using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib{
	///<summary>A GenericStorage implementation which is a No-Op in that it doesn't really do anything except be able to return the current argument value. It s useful for "clear-only" SavedStringsGenericConveyor requirements.</summary>
	public class NoGenericStorage:GenericStorage{
		///<summary>Ctor.</summary>
		public NoGenericStorage(GenericFunction genericFunction){
		}

		/// <summary>
		/// Values are discarded, so nothing is kept for later recall or saving.
		/// </summary>
		public override void StoreEvent(ValueEventArgs ungroupedVal,FunctionNewValueOrigin valueOrigin){
			//NOP
		}
	}
}
