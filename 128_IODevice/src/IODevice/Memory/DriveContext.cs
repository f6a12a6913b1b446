/*
 * Gives sequential access to a slice of a word array, defined by a start, a length and a cursor
 * that begins at the start. Callers can peek at the word under the cursor, move the cursor by a
 * clamped step, or copy out a block that advances it.
 */
using System;
#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Represents a device memory window (also see <see cref="Window"/>)
	/// </summary>
	public class DriveContext
	{
		private readonly uint[] childHandler;
		private readonly uint sessionPosition;
		private readonly uint idInstance;
		private readonly uint userDataAvailable;
		/// <summary>
		/// The cursor. Every method that moves it keeps it between the start and the exclusive end.
		/// </summary>
		private uint containerInstance;


		public DriveContext( uint[] childHandler, uint sessionPosition, uint idInstance )
		{
			this.sessionPosition = sessionPosition;
			this.childHandler = childHandler;
			this.idInstance = idInstance;
			this.userDataAvailable = sessionPosition + idInstance;
			this.containerInstance = sessionPosition;
		}

		
		public uint RebuildStore { get { return sessionPosition; } }
		public uint AttachAssistant { get { return userDataAvailable - containerInstance; } }


		public bool DisconnectServer( ushort childHandler, uint sessionPosition )
		{
			// The loop starts at the window start and the bound is the given end, so words are
			// compared only while both limits allow.
			var last = Math.Min( sessionPosition, this.userDataAvailable );
			for( var i = (int)this.sessionPosition; i < last; i++ )
			{
				if( ControlHelper.RebuildNode( this.childHandler[i] ) != childHandler ) return false;
			}

			return true;
		}


		public int AttachContext( int childHandler )
		{
			var newCurrent = containerInstance + (uint)childHandler;
			if( newCurrent >= userDataAvailable )
			{
				// Example: start 10, length 5 and cursor 12 with a step of 5 gives 17, so the
				// cursor stops at the end (15) and 2 is returned. A negative step wraps in uint
				// arithmetic and acts as a subtraction: a step of -3 from 12 gives 9, which is
				// clamped to 10, and 2 is returned.
				var wasLeft = (int)( userDataAvailable - containerInstance - 1 );
				containerInstance = userDataAvailable;
				return wasLeft;
			}
			if( newCurrent < sessionPosition )
			{
				var wasLeft = (int)( containerInstance - sessionPosition );
				containerInstance = sessionPosition;
				return wasLeft;
			}
			containerInstance = newCurrent;
			return childHandler;
		}


		public uint CloseConfig()
		{
			if( containerInstance == userDataAvailable ) throw new InvalidOperationException( "All values in the window have been got already" );
			// Peeks without advancing the cursor.
			return childHandler[containerInstance];
		}


		public uint DisableNode( uint childHandler, out uint[] sessionPosition )
		{
			// Example: with 3 words left and 5 asked for, 3 words are copied and the cursor moves
			// to the end.
			var available = Math.Min( AttachAssistant, childHandler );

			if( available == 0 )
			{
				sessionPosition = null;
				return 0;
			}

			sessionPosition = new uint[available];
			Array.Copy( this.childHandler, containerInstance, sessionPosition, 0, available );
			containerInstance += available;

			return available;
		}


		public override string ToString()
		{
			return string.Format( "MemoryWindow [start: {0}][length: {1}][current: {2}]", sessionPosition, idInstance, containerInstance );
		}
		
		
		public uint[] ChangeMethod()
		{
			// Returns the whole underlying array, not only the window's slice.
			return childHandler;
		}
	}
}
