/*
 * Keeps a set of ResourceType devices in a dictionary keyed by the integer value each device's
 * DisableConfig had when it was added, with every read and change made under syncRoot. Add,
 * Remove, RemoveAtIndex and RemoveAll change the dictionary only through CoreAdd and CoreRemove
 * inside the lock. They then raise DeviceAdded or DeviceRemoved followed by Changed after the lock
 * is released. CoreAdd subscribes to each device's fontPosition and parentWrapper events and
 * CoreRemove unsubscribes, so only member devices have them forwarded as DeviceImage and
 * DeviceVersionListChanged. Each public or internal change is bracketed by Start and Stop trace
 * events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
	public sealed class DeviceCollection : IEnumerable<ResourceType>
	{
		/// <summary>
		/// Checked applies CanRemove before removing; Forced skips that test.
		/// </summary>
		public enum RemovalMode
		{
			Checked,
			Forced
		}

		public enum RemovalResult
		{
			NotFound,
			Prohibited,
			Removed
		}

		/// <summary>
		/// Static, so every collection instance writes to the same trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("IODevice.DeviceCollection", true);

		public static SeverityTraceSource Tracer
		{
			get
			{
				return traceSource;
			}
		}

		/// <summary>
		/// The index is a dictionary key taken from DisableConfig, not a position; a missing key
		/// gives null.
		/// </summary>
		public ResourceType GetDevice(int index)
		{
			ResourceType device;
			lock (syncRoot)
			{
				if (devices.TryGetValue(index, out device))
					return device;
				return null;
			}
		}

		/// <summary>
		/// A device is refused only when FormatWindow and CloseActivator are both true; every other
		/// combination returns true.
		/// </summary>
		public bool CanRemove(ResourceType device)
		{
			if (device.FormatWindow)
				return !device.CloseActivator;
			return true;
		}

		/// <summary>
		/// Returns false without raising events when the key or the device is already present;
		/// events fire only after a successful add.
		/// </summary>
		internal bool Add(ResourceType device)
		{
			Tracer.TraceEvent(TraceEventType.Start, 0, "{0} Add(\"{1}\")", this, device);
			try
			{
				lock (syncRoot)
				{
					if (!CoreAdd(device))
					{
						Tracer.TraceEvent(TraceEventType.Warning, 0,
						                  "{0} Add(\"{1}\") failed to add to collection", this, device);
						return false;
					}
				}
				OnDeviceAdded(new DeviceEventArgs(device));
				OnChanged();
				return true;
			}
			finally
			{
				Tracer.TraceEvent(TraceEventType.Stop, 0, "{0} Add(\"{1}\")", this, device);
			}
		}

		/// <summary>
		/// The Checked test runs before the lookup, so a non-removable device that is not in the
		/// collection yields Prohibited rather than NotFound.
		/// </summary>
		public RemovalResult Remove(ResourceType device, RemovalMode mode)
		{
			Tracer.TraceEvent(TraceEventType.Start, 0, "{0} Remove(\"{1}\")", this, device);
			try
			{
				lock (syncRoot)
				{
					if (mode == RemovalMode.Checked && !CanRemove(device))
						return RemovalResult.Prohibited;
					if (!CoreRemove(device))
						return RemovalResult.NotFound;
				}
				Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} Remove(\"{1}\"): removed device", this, device);
				OnDeviceRemoved(new DeviceEventArgs(device));
				OnChanged();
				return RemovalResult.Removed;
			}
			finally
			{
				Tracer.TraceEvent(TraceEventType.Stop, 0, "{0} Remove(\"{1}\")", this, device);
			}
		}

		public RemovalResult RemoveAtIndex(int index, out ResourceType device, RemovalMode mode)
		{
			Tracer.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAtIndex({1})", this, index);
			try
			{
				lock (syncRoot)
				{
					// GetDevice locks syncRoot again; the nested lock succeeds because the same
					// thread already holds it.
					device = GetDevice(index);
					if (device == null)
					{
						Tracer.TraceEvent(TraceEventType.Verbose, 0,
						                  "{0} RemoveAtIndex({1}): no device at index", this, index);
						return RemovalResult.NotFound;
					}
					if (mode == RemovalMode.Checked && !CanRemove(device))
					{
						Tracer.TraceEvent(TraceEventType.Verbose, 0,
						                  "{0} RemoveAtIndex({1}): removal of \"{2}\" was prohibited",
						                  this, index, device);
						return RemovalResult.Prohibited;
					}
					if (!CoreRemove(device))
						return RemovalResult.NotFound;
				}
				Tracer.TraceEvent(TraceEventType.Verbose, 0,
				                  "{0} RemoveAtIndex({1}): removed \"{2}\"",
				                  this, index, device);
				OnDeviceRemoved(new DeviceEventArgs(device));
				OnChanged();
				return RemovalResult.Removed;
			}
			finally
			{
				Tracer.TraceEvent(TraceEventType.Stop, 0,
				                  "{0} RemoveAtIndex({1})", this, index);
			}
		}

		/// <summary>
		/// Example: with three devices, one refused by CanRemove, Checked mode returns and removes
		/// the other two, while Forced returns all three. An empty result returns early with no
		/// events.
		/// </summary>
		internal ResourceType[] RemoveAll(RemovalMode mode)
		{
			Tracer.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAll({1})", this, mode);
			try
			{
				ResourceType[] deviceArray;
				int count;
				lock (syncRoot)
				{
					count = devices.Count;
					deviceArray = mode == RemovalMode.Forced ? devices.Values.ToArray() :
						devices.Values.Where(CanRemove).ToArray();
					if (deviceArray.Length == 0)
						return deviceArray;
					// The logged number is the collection's total count, not the number of devices
					// selected.
					Tracer.TraceEvent(TraceEventType.Verbose, 0,
					                  "{0} RemoveAll({1}): Attempting to remove {2} devices",
					                  this, mode, count);
					foreach (ResourceType device in deviceArray)
					{
						Tracer.TraceEvent(TraceEventType.Verbose, 0,
						                  "{0} RemoveAll({1}): removing \"{2}\"",
						                  this, mode, device);
						CoreRemove(device);
					}
					// Events are raised only when the dictionary actually shrank; in that case
					// DeviceRemoved is raised once for every element of the array.
					if (devices.Count == count)
					{
						Tracer.TraceEvent(TraceEventType.Verbose, 0,
						                  "{0} RemoveAll({1}): no devices removed", this, mode);
						return deviceArray;
					}
				}
				foreach (ResourceType device in deviceArray)
					OnDeviceRemoved(new DeviceEventArgs(device));
				OnChanged();
				return deviceArray;
			}
			finally
			{
				Tracer.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAll({1})", this, mode);
			}
		}

		private bool CoreAdd(ResourceType device)
		{
			// The key test comes first, so a device whose key is taken is rejected with a Verbose
			// trace even if it is the same object.
			if (devices.ContainsKey((int)device.DisableConfig))
			{
				Tracer.TraceEvent(TraceEventType.Verbose, 0,
				                  "{0} CoreAdd({1}): already has a device at {2}",
				                  this, device, device.DisableConfig);
				return false;
			}
			// ContainsValue scans all entries using the default equality for ResourceType.
			if (devices.ContainsValue(device))
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "{0} CoreAdd({1}): already in collection",
				                  this, device);
				return false;
			}
			devices.Add((int)device.DisableConfig, device);
			// These subscriptions are undone in CoreRemove; they stay active for as long as the
			// device is in the dictionary.
			device.fontPosition += Device_Image;
			device.parentWrapper += Device_VersionListChanged;
			return true;
		}

		private bool CoreRemove(ResourceType device)
		{
			if (!devices.ContainsValue(device))
			{
				Tracer.TraceEvent(TraceEventType.Verbose, 0,
				                  "{0} CoreRemove({1}): device not in collection", this, device);
				return false;
			}
			// Removal is by the key that maps to this device, which may differ from its current
			// DisableConfig if that changed after the device was added.
			int key = devices.First(pair => EqualityComparer<ResourceType>.Default.Equals(pair.Value, device)).Key;
			if (!devices.Remove(key))
			{
				Tracer.TraceEvent(TraceEventType.Error, 0,
				                  "{0} CoreRemove({1}): failed to remove device at {2}",
				                  this, device, key);
				return false;
			}
			// Unsubscribing means a removed device's later events are no longer forwarded.
			device.fontPosition -= Device_Image;
			device.parentWrapper -= Device_VersionListChanged;
			return true;
		}

		private void Device_Image(object sender, ImageType e)
		{
			OnDeviceImage(e);
		}

		private void Device_VersionListChanged(object sender, VersionListValueEventArgs e)
		{
			// The device is taken from sender; if sender is not a ResourceType the event args
			// carry null.
			OnDeviceVersionListChanged(new DeviceEventArgs(sender as ResourceType));
		}

		/// <summary>
		/// Each key is fixed at add time and is not updated if the device's DisableConfig changes
		/// later.
		/// </summary>
		private readonly Dictionary<int, ResourceType> devices = new Dictionary<int, ResourceType>();
		private readonly object syncRoot = new object();

		public event EventHandler<DeviceEventArgs> DeviceAdded;

		private void OnDeviceAdded(DeviceEventArgs e)
		{
			// Copying the delegate to a local means an unsubscribe on another thread between the
			// null check and the call cannot leave it null.
			EventHandler<DeviceEventArgs> deviceAdded = this.DeviceAdded;
			if (deviceAdded == null)
				return;
			deviceAdded(this, e);
		}

		public event EventHandler<DeviceEventArgs> DeviceRemoved;

		private void OnDeviceRemoved(DeviceEventArgs e)
		{
			EventHandler<DeviceEventArgs> deviceRemoved = this.DeviceRemoved;
			if (deviceRemoved == null)
				return;
			deviceRemoved(this, e);
		}

		public event EventHandler Changed;

		private void OnChanged()
		{
			EventHandler changed = this.Changed;
			if (changed == null)
				return;
			changed(this, EventArgs.Empty);
		}

		public event EventHandler<ImageType> DeviceImage;

		private void OnDeviceImage(ImageType e)
		{
			EventHandler<ImageType> deviceImage = this.DeviceImage;
			if (deviceImage == null)
				return;
			deviceImage(this, e);
		}

		public event EventHandler<DeviceEventArgs> DeviceVersionListChanged;

		private void OnDeviceVersionListChanged(DeviceEventArgs e)
		{
			EventHandler<DeviceEventArgs> deviceVersionListChanged = this.DeviceVersionListChanged;
			if (deviceVersionListChanged == null)
				return;
			deviceVersionListChanged(this, e);
		}

		/// <summary>
		/// ToList copies the values while the lock is held, so iteration runs without the lock and
		/// sees none of the changes made after the call.
		/// </summary>
		public IEnumerator<ResourceType> GetEnumerator()
		{
			lock (syncRoot)
				return devices.Values.ToList().GetEnumerator();
		}

		/// <summary>
		/// The non-generic enumerator uses the same snapshot.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
