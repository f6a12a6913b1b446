using System;
using System.Linq;

namespace PRIRORA.DanteDotNet.Browsing
{
	/// <summary>
	/// Structure containing a count of total changed objects within a specified snapshot of activity time. 
	/// </summary>
	public class ActivitySnapshot : IEquatable<ActivitySnapshot>
	{
		readonly DateTime generated;

		public ActivitySnapshot()
		{
			generated = DateTime.Now;
		}

		/// <summary>
		///  Copy constructor.
		/// </summary>
		/// <param name="other"></param>
		public ActivitySnapshot(ActivitySnapshot other)
		{
			// Keeps the source's timestamp, so the copy reports when the original was taken, not
			// when the copy was made.
			generated = other.Timestamp;
			NetworkChangeCount = other.NetworkChangeCount;
			NodeAdditionCount = other.NodeAdditionCount;
			NodeModificationCount = other.NodeModificationCount;
			NodeRemovalCount = other.NodeRemovalCount;
			SocketsChangeCount = other.SocketsChangeCount;
		}

		/// <summary>
		/// The timestamp of when this snapshot was taken.
		/// </summary>
		public DateTime Timestamp
		{
			get { return generated; }
		}

		/// <summary>
		/// A count of any changes to the network.
		/// </summary>
		public uint NetworkChangeCount { get; internal set; }
		/// <summary>
		/// Count of any nodes added to the network.
		/// </summary>
		public uint NodeAdditionCount { get; internal set; }
		/// <summary>
		/// Count of changes to existing known nodes.
		/// </summary>
		public uint NodeModificationCount { get; internal set; }
		/// <summary>
		/// Count of nodes removed from the network.
		/// </summary>
		public uint NodeRemovalCount { get; internal set; }
		/// <summary>
		/// Total of all node changes, calculated from NodeAdditionCount + NodeModificationCount + NodeRemovalCount.
		/// </summary>
		public uint NodeChangeCount
		{
			// Unsigned addition wraps on overflow instead of throwing, so a very large sum can
			// come out smaller than one of its parts.
			get { return NodeAdditionCount + NodeModificationCount + NodeRemovalCount; }
		}
		/// <summary>
		/// Count of changes to sockets on any device on the network.
		/// </summary>
		public uint SocketsChangeCount { get; internal set; }
		/// <summary>
		/// Does any change exist in this snapshot? 
		/// </summary>
		/// <returns>If any count is greater than 0, returns true, otherwise returns false.</returns>
		public bool AnyActivity
		{
			get { return NetworkChangeCount > 0 || NodeChangeCount > 0 || SocketsChangeCount > 0; }
		}

		public ActivitySnapshot Subtract(ActivitySnapshot other)
		{
			// The result gets a new timestamp, not either input's. Counts are unsigned and
			// unchecked, so subtracting a larger snapshot wraps around: 3 - 5 gives 4294967294,
			// not -2.
			return new ActivitySnapshot
			{
				NetworkChangeCount = NetworkChangeCount - other.NetworkChangeCount,
				NodeAdditionCount = NodeAdditionCount - other.NodeAdditionCount,
				NodeModificationCount = NodeModificationCount - other.NodeModificationCount,
				NodeRemovalCount = NodeRemovalCount - other.NodeRemovalCount,
				SocketsChangeCount = SocketsChangeCount - other.SocketsChangeCount
			};
		}
		/// <summary>
		/// Defines how two ActivitySnapshots can be determined to be equal. 
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(ActivitySnapshot other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			// Timestamp is left out, so snapshots taken at different times with equal counts
			// compare equal. GetHashCode and Equals(object) are not overridden, so hashed
			// collections still match by reference.
			return
				NetworkChangeCount == other.NetworkChangeCount &&
				NodeAdditionCount == other.NodeAdditionCount &&
				NodeModificationCount == other.NodeModificationCount &&
				NodeRemovalCount == other.NodeRemovalCount &&
				SocketsChangeCount == other.SocketsChangeCount;
		}
	}
}
