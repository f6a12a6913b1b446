using System;

namespace PRIRORA.NetworkTypes
{
	/// <summary> Each Project Item must inherit from this interface.
	/// These methods are used by the Project DLL to drive item data saves, pre-load checks, 
	/// data loads, and preparations for shutdown.
	/// 
	/// Note that in the following methods that take or receive a byte array:
	///		a) This allows us to use the same code to marshall items when they are a real "object" (like
	///		some sort of array index or dictionary), and when they are just a byte blob.
	///		b) The memento instance is owned by the project item, and so is responsible for
	///		deleting, clearing or reusing it after the method has returned
	/// </summary>
	public interface IProjectItem
	{
		String Name();
		String FileName();
		Int32 DataMajorVersion();
		Int32 DataMinorVersion();
		Boolean UnsavedData();
		void ClearUnsavedDataFlag();

		//-------------------------------------------------------------------------------------
		void Save( out ProjectItemMemento itemMemento );
		void Load( ProjectItemMemento itemMemento );
		void WaitForLoadCompletion();
		void Clear();
		void SafeShutdown();
		void WaitForSafeShutdownCompletion();

		//-------------------------------------------------------------------------------------
		Boolean CheckValidDataVersion( Int32 dataMajorVer );
	}
}
