using SolteRen;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// This class is used to allocate and track an internal index for each Dante device that has been browsed.
	/// </summary>
	public class BrowsedDeviceIndexAllocator
	{
		/// <summary>
		/// Contains the singleton instance.
		/// </summary>
		private static readonly Lazy<BrowsedDeviceIndexAllocator> instance = new Lazy<BrowsedDeviceIndexAllocator>(() => new BrowsedDeviceIndexAllocator());

		/// <summary>
		/// Maps the allocated indices to the device IDs they have been assigned to.
		/// </summary>
		private readonly IndexMap<DeviceId> indexMap = new IndexMap<DeviceId>();
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrowsedDeviceIndexAllocator");

		/// <summary>
		/// Used to keep track of which IDs have been allocated but not yet committed or cancelled.
		/// </summary>
		private readonly Dictionary<DeviceId, int> pendingAllocations = new Dictionary<DeviceId, int>();

		/// <summary>
		/// Private so that the only instance is the one created lazily through Instance; every
		/// browser and monitor then shares one index space.
		/// </summary>
		private BrowsedDeviceIndexAllocator()
		{
		}

		/// <summary>
		/// This property contains the singleton instance.
		/// </summary>
		public static BrowsedDeviceIndexAllocator Instance { get { return instance.Value; } }

		/// <summary>
		/// This property contains a collection of the indices that have already been allocated.
		/// </summary>
		public int[] AllocatedIndices
		{ get { return this.indexMap.AllocatedIndices; } }

		/// <summary>
		/// This property contains a mapping of all indices that have already been allocated, mapping them to
		/// the device IDs they have been assigned to.
		/// </summary>
		public Dictionary<int, DeviceId> DeviceIdsByIndex
		{
			// Builds a new dictionary on each read, so callers get a snapshot that later
			// allocations do not change.
			get { return this.indexMap.AllocatedIndices.ToDictionary(index => index, GetDeviceIdByIndex); }
		}

		/// <summary>
		/// This method comprises the entry point for the device index allocation, which is used to assign a new index
		/// to a given Dante device.  If the device already has an index, that index is returned.
		/// </summary>
		/// <remarks>
		/// A new allocation is kept pending until it is either committed through <see cref="CommitAllocation"/>
		/// or reverted through <see cref="CancelAllocation"/>.
		/// </remarks>
		public int AllocateIndexToDevice(DeviceId deviceId)
		{
			{
				int currentIndex;
				// A device that already holds an index keeps it, so repeated detect and modify
				// events for one device never use up more indices.
				if (this.indexMap.Resolve(deviceId, out currentIndex))
				{
					return currentIndex;
				}
			}

			int allocatedIndex;
			// When the map cannot hand out an index, -1 is returned; callers test for -1 before
			// committing.
			if (!this.indexMap.Allocate(deviceId, out allocatedIndex))
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Failed to allocate new ID for detected device {0}", deviceId);
				return -1;
			}

			// The index is reserved in the map at once but counts as pending, and
			// AllocatedIndicesChanged is held back until the commit.
			this.pendingAllocations[deviceId] = allocatedIndex;
			return allocatedIndex;
		}

		/// <summary>
		/// This method can be used to deallocate an index from a given device ID.
		/// </summary>
		public void DeallocateIndexFromDevice(DeviceId deviceId)
		{
			// A pending device is only cancelled, so no change event fires for an index that
			// listeners were never told about.
			if (this.pendingAllocations.ContainsKey(deviceId))
			{
				CancelAllocation(deviceId);
				return;
			}

			if (!this.indexMap.Deallocate(deviceId))
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Failed to deallocate unknown device {0}", deviceId);
				return;
			}

			OnAllocatedIndicesChanged();
		}

		/// <summary>
		/// This method should be called to commit the pending index allocation.
		/// </summary>
		/// <returns>true if the pending allocation for the given ID was committed, false if it could not be found.</returns>
		public bool CommitAllocation(DeviceId deviceId)
		{
			// Commit without a pending allocation is a no-op returning false; this is the case for
			// a device that already had an index.
			if (!this.pendingAllocations.ContainsKey(deviceId)) return false;
			this.pendingAllocations.Remove(deviceId);
			OnAllocatedIndicesChanged();
			return true;
		}

		/// <summary>
		/// This method cancels a pending device allocation and releases the allocated index.
		/// </summary>
		/// <returns>true if the pending allocation was cancelled, false if it was not found.</returns>
		public bool CancelAllocation(DeviceId deviceId)
		{
			if (!this.pendingAllocations.ContainsKey(deviceId)) return false;
			this.pendingAllocations.Remove(deviceId);
			// Cancelling frees the index in the map but raises no event, because the allocation
			// was never announced.
			this.indexMap.Deallocate(deviceId);
			return true;
		}

		/// <summary>
		/// This method can be used to look up a device ID by its index.
		/// </summary>
		public DeviceId GetDeviceIdByIndex(int index)
		{
			DeviceId deviceId;
			// Returns null, not a default, when the index is unknown.
			return this.indexMap.Lookup(index, out deviceId) ? deviceId : null;
		}

		/// <summary>
		/// This method can be used to look up the index of a given device ID.
		/// </summary>
		public int GetDeviceIndex(DeviceId deviceId)
		{
			int index;
			// Returns -1 for an unknown device, the same marker AllocateIndexToDevice uses on
			// failure.
			return this.indexMap.Resolve(deviceId, out index) ? index : -1;
		}

		/// <summary>
		/// This event is fired when a device has been removed, or a pending addition has been committed to the collection
		/// of allocated device IDs.
		/// </summary>
		public event EventHandler AllocatedIndicesChanged;

		private void OnAllocatedIndicesChanged()
		{
			// Copying the delegate first means a handler removed on another thread between the
			// null check and the call cannot cause a null call.
			var handler = this.AllocatedIndicesChanged;
			if (handler != null) handler(this, EventArgs.Empty);
		}
	}
}
