/*
 * Thread-safe map from each device id to the metering clients attached to it. Every operation
 * takes one lock. Each device's array is replaced rather than edited, so arrays returned to
 * callers can be iterated without the lock. A client can appear under only one device because
 * TryAddClient rejects any object already present. Add and remove report whether a device gained
 * its first client or lost its last, and the server uses that to subscribe and unsubscribe.
 */
using SolteRen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante.Metering
{
	internal class MeteringClientRegistry
	{
		private readonly object syncRoot = new object();

		private readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<DeviceId, MeteringClient[]>();

		public MeteringClientRegistry()
		{
		}

		/// <summary>
		/// Throws for a null device before taking the lock. Adding the same object again, under any
		/// device, returns false.
		/// </summary>
		public bool TryAddClient(MeteringClient client, out bool isFirstForDevice)
		{
			isFirstForDevice = false;
			DeviceId deviceId = client.DeviceId;
			if (deviceId == null)
			{
				throw new ArgumentException("Client specifies a null device.", "client");
			}
			lock (syncRoot)
			{
				if (ContainsClient(client))
				{
					return false;
				}
				if (clientsByDevice.TryGetValue(deviceId, out MeteringClient[] existingClients))
				{
					List<MeteringClient> list = existingClients.ToList<MeteringClient>();
					list.Add(client);
					clientsByDevice[deviceId] = list.ToArray();
				}
				else
				{
					clientsByDevice[deviceId] = new MeteringClient[] { client };
					isFirstForDevice = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Finds the device by scanning every array for the client. If none contains it,
		/// FirstOrDefault yields a default pair whose Key is null, and the method returns false.
		/// </summary>
		public bool TryRemoveClient(MeteringClient client, out bool wasLastForDevice)
		{
			wasLastForDevice = false;
			DeviceId key;
			lock (syncRoot)
			{
				KeyValuePair<DeviceId, MeteringClient[]> keyValuePair = clientsByDevice.FirstOrDefault<KeyValuePair<DeviceId, MeteringClient[]>>((KeyValuePair<DeviceId, MeteringClient[]> kvp) => kvp.Value.Contains<MeteringClient>(client));
				key = keyValuePair.Key;
				if (key == null)
				{
					return false;
				}
				MeteringClient[] value = keyValuePair.Value;
				// A device whose last client leaves is removed entirely, so no device ever maps to
				// an empty array.
				if (value.Length == 1)
				{
					clientsByDevice.Remove(key);
					wasLastForDevice = true;
				}
				else
				{
					List<MeteringClient> list = value.ToList<MeteringClient>();
					list.Remove(client);
					clientsByDevice[key] = list.ToArray();
				}
			}
			return true;
		}

		/// <summary>
		/// Returns every client once and empties the map. The server uses the result to unsubscribe
		/// devices and notify clients.
		/// </summary>
		public MeteringClient[] RemoveAllClients()
		{
			MeteringClient[] array;
			lock (syncRoot)
			{
				array = clientsByDevice.SelectMany<KeyValuePair<DeviceId, MeteringClient[]>, MeteringClient>((KeyValuePair<DeviceId, MeteringClient[]> kvp) => kvp.Value).Distinct<MeteringClient>().ToArray<MeteringClient>();
				clientsByDevice.Clear();
			}
			return array;
		}

		/// <summary>
		/// Returns null when the device has no clients. Otherwise removes the device and returns
		/// its whole array.
		/// </summary>
		internal MeteringClient[] RemoveDevice(DeviceId deviceId)
		{
			lock (syncRoot)
			{
				if (!clientsByDevice.TryGetValue(deviceId, out MeteringClient[] clients))
				{
					return null;
				}
				clientsByDevice.Remove(deviceId);
				return clients;
			}
		}

		internal MeteringClient[] GetClients(DeviceId deviceId)
		{
			lock (syncRoot)
			{
				if (clientsByDevice.TryGetValue(deviceId, out MeteringClient[] clients))
				{
					return clients;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null rather than an empty array when no client is registered.
		/// </summary>
		internal MeteringClient[] GetAllClients()
		{
			lock (syncRoot)
			{
				MeteringClient[] array = clientsByDevice.SelectMany<KeyValuePair<DeviceId, MeteringClient[]>, MeteringClient>((KeyValuePair<DeviceId, MeteringClient[]> v) => v.Value).ToArray<MeteringClient>();
				if (array.Length != 0)
				{
					return array;
				}
			}
			return null;
		}

		/// <summary>
		/// Compares by reference. TryAddClient calls it only while holding syncRoot.
		/// </summary>
		private bool ContainsClient(MeteringClient client)
		{
			return clientsByDevice.Values.SelectMany<MeteringClient[], MeteringClient>((MeteringClient[] clients) => clients).Any<MeteringClient>((MeteringClient existing) => (object)existing == (object)client);
		}

		/// <summary>
		/// Clears every entry under the lock without notifying any client.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			lock (syncRoot)
			{
				clientsByDevice.Clear();
			}
		}
	}
}
