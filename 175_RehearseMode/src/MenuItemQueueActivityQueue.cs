/*
 * Holds one shared instance per index in the Character regularity range, each remembering the
 * PairedIO currently assigned to it and raising nextReason whenever that assignment actually
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal sealed class MenuItemQueueActivityQueue
	{

		public const string queryHeader = "LockToRehearsalInput";

		private static readonly MenuItemQueueActivityQueue[] allInstances;

		static MenuItemQueueActivityQueue()
		{
			// Example: if Min gives 4 and Max gives 7, count is 7 - 4 + 1 = 4, the instances get
			// indexes 4 to 7, and ChangeVector then reports 4.
			int first = ( int ) AssignerRegularityHelper.Min( AssignerRegularity.Character );
			int count = ( int ) AssignerRegularityHelper.Max( AssignerRegularity.Character ) - first + 1;
			allInstances = Enumerable.Range( first, count ).Select( index => new MenuItemQueueActivityQueue( index ) ).ToArray();
		}

		private readonly int index;
		private readonly object syncRoot = new object();
		private PairedIO pathSendReturnComponentPair;

		private MenuItemQueueActivityQueue( int index )
		{
			this.index = index;
		}

		public static uint ChangeVector
		{
			get
			{
				return ( uint ) allInstances.Length;
			}
		}

		public static IEnumerable<MenuItemQueueActivityQueue> DeleteStub
		{
			get
			{
				return allInstances;
			}
		}

		public int ClosePartition
		{
			get
			{
				return index;
			}
		}

		public PairedIO PathSendReturnComponentPair
		{
			get
			{
				return pathSendReturnComponentPair;
			}
			private set
			{
				pathSendReturnComponentPair = value;
			}
		}

		public void IncreasePlugin( PathId pathId, PairedIO pathIO )
		{
			PathIOChangeEventArgs eventArgs;
			lock ( syncRoot )
			{
				// An equal assignment, including null replaced by null, returns without an event;
				// Equals is called only on a non-null current value.
				if ( PathSendReturnComponentPair == null ? pathIO == null : PathSendReturnComponentPair.Equals( pathIO ) ) return;
				eventArgs = new PathIOChangeEventArgs
				{
					OldPathIO = PathSendReturnComponentPair,
					NewPathIO = pathIO
				};
				PathSendReturnComponentPair = pathIO;
			}
			// The event fires outside the lock so handlers can call back into this instance;
			// eventArgs holds the old and new values captured inside the lock.
			OnPathIOChanged( eventArgs );
		}

		public event EventHandler<PathIOChangeEventArgs> nextReason;

		private void OnPathIOChanged( PathIOChangeEventArgs eventArgs )
		{
			nextReason?.Invoke( this, eventArgs );
		}

	}
}
