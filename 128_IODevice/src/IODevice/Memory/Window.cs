using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// I/O device memory represented by map of daisy chain index to array of memory
	/// </summary>
	public abstract class Window
	{
		/// <summary>
		/// Size of I/O device memory in bytes
		/// </summary>
		public const int idInstance = 1024;
		
		
		/// <summary>
		/// The value is only stored and exposed through CloseConfig; it is never used inside this
		/// class.
		/// </summary>
		private readonly int userDataAvailable;
		
		
		/// <summary>
		/// Map of daisy chain indices to the memory of that device
		/// </summary>
		private readonly Dictionary<int, uint[]> containerInstance;
		
		
		/// <summary>
		/// Interface to device to send changes to daisy chained device memory to
		/// </summary>
		private TeltanexEventArgs firstVersion;


		private readonly object nameHandle = new object();


		protected Window( int childHandler, int sessionPosition )
		{
			userDataAvailable = childHandler;
			// One zeroed 1024-word buffer per daisy-chained unit, keyed 0..count-1; the set of
			// keys is fixed after construction.
			containerInstance = Enumerable.Range( 0, sessionPosition ).ToDictionary( ToggleConnection, UncheckAddin );
		}
		
		
		public int CloseConfig { get { return userDataAvailable; } }
		
		
		public void DisableNode( TeltanexEventArgs childHandler )
		{
			var lockTaken = false;

			try
			{
				Monitor.Enter( nameHandle, ref lockTaken );
				firstVersion = childHandler;
				// A new listener receives the full contents of every unit at once, so it starts in
				// step with memory.
				Exit();
			}
			finally
			{
				if( lockTaken ) Monitor.Exit( nameHandle );
			}
		}


		public void ChangeMethod()
		{
			var lockTaken = false;

			try
			{
				Monitor.Enter( nameHandle, ref lockTaken );
				Exit();
			}
			finally
			{
				if( lockTaken ) Monitor.Exit( nameHandle );
			}
		}
		
		
		public void FindDockingPane( int childHandler, int sessionPosition, ushort[] idInstance )
		{
			if( containerInstance.ContainsKey( childHandler ) == false ) throw new ArgumentException( "Invalid daisy chain index", "daisyChainIndex" );
			// Both the start and the end are checked; for example address 1000 with 30 words fails
			// because 1030 is more than 1024.
			if( sessionPosition >= Window.idInstance ) throw new ArgumentException( "Address is out of range", "address" );
			if( sessionPosition + idInstance.Length > Window.idInstance ) throw new ArgumentException( "Block of data is too long", "data" );
			
			AttachContext( childHandler, sessionPosition, idInstance );
		}


		public uint[] CleanTextFile( int childHandler, int sessionPosition, int idInstance )
		{
			if( containerInstance.ContainsKey( childHandler ) == false ) throw new ArgumentException( "Invalid daisy chain index", "daisyChainIndex" );
			if( sessionPosition >= Window.idInstance ) throw new ArgumentException( "Address is out of range", "address" );
			if( sessionPosition + idInstance > Window.idInstance ) throw new ArgumentException( "Length is too big", "length" );
			
			// get copy of current window
			var source = containerInstance[childHandler];
			var result = new uint[idInstance];
			// BlockCopy counts bytes, so word offsets are scaled by 4: address 10 is byte 40.
			var offset = sessionPosition * sizeof( uint );
			var count = idInstance * sizeof( uint );
			
			Buffer.BlockCopy( source, offset, result, 0, count );

			return result;
		}


		protected abstract void AttachContext( int childHandler, int sessionPosition, ushort[] idInstance );


		/// <summary>
		/// Unlike the other entry points there is no range check, so an overrun surfaces as an
		/// ArgumentException from BlockCopy.
		/// </summary>
		public void UnregisterProcess( int childHandler, int sessionPosition, int idInstance, uint[] userDataAvailable )
		{
			if( containerInstance.ContainsKey( childHandler ) == false ) throw new ArgumentException( "Invalid daisy chain index", "daisyChainIndex" );

			var dest = containerInstance[childHandler];
			var count = idInstance * sizeof( uint );
			var offset = sessionPosition * sizeof( uint );

			// The copy is made outside the lock; only the notification is serialised with listener
			// changes.
			Buffer.BlockCopy( userDataAvailable, 0, dest, offset, count );
			
			var lockTaken = false;
			
			try
			{
				Monitor.Enter( nameHandle, ref lockTaken );
				// The listener gets the whole unit buffer, with the address and count showing
				// which part changed.
				if( firstVersion != null ) firstVersion.ViewToolbar( childHandler, sessionPosition, idInstance, dest );
			}
			finally
			{
				if( lockTaken ) Monitor.Exit( nameHandle );
			}
		}


		private void Exit()
		{
			if( firstVersion == null ) return;

			foreach( var kvp in containerInstance )
			{
				firstVersion.ViewToolbar( kvp.Key, 0, idInstance, kvp.Value );
			}
		}


		/// <summary>
		/// Interface in client devices
		/// </summary>
		public interface TeltanexEventArgs
		{
			/// <summary>
			/// Called by this object when the window has changed
			/// </summary>
			/// <param name="childHandler">The daisy chain index of this element's device</param>
			/// <param name="sessionPosition">Address relevant to device</param>
			/// <param name="idInstance">Number of values</param>
			/// <param name="userDataAvailable">The memory that changed</param>
			void ViewToolbar( int childHandler, int sessionPosition, int idInstance, uint[] userDataAvailable );
		}
		
		
		private static int ToggleConnection( int childHandler ) { return childHandler; }


		private static uint[] UncheckAddin( int childHandler ) { return new uint[idInstance]; }
	}
}
