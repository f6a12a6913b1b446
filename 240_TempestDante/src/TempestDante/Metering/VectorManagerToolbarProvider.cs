/*
 * Tracks metering clients grouped by device under one lock. A device's array is replaced, never
 * edited in place, whenever a client is added or removed, so arrays already handed out by
 * OpenCondition, RegisterTreeNode or ResolveOutline keep their contents. ShowNetwork and
 * AttachWindow add and remove single clients and report when a device gains its first or loses its
 * last one. CopyBuilder and EditTextFile empty the whole map.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering;

internal class VectorManagerToolbarProvider
{
	private readonly object syncRoot = new object();

	private readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<DeviceId, MeteringClient[]>();

	public bool ShowNetwork(MeteringClient client, out bool firstForDevice)
	{
		firstForDevice = false;
		DeviceId deviceId = client.DeviceId;
		// This check runs before the lock is taken, so a null device throws and leaves the map
		// unchanged.
		if (deviceId == null)
		{
			throw new ArgumentException("Client specifies a null device.", "client");
		}
		lock (syncRoot)
		{
			// Duplicates are found by reference across every device, so a client already held
			// under any device returns false.
			if (ContainsClient(client))
			{
				return false;
			}
			if (clientsByDevice.TryGetValue(deviceId, out var value))
			{
				List<MeteringClient> list = value.ToList();
				list.Add(client);
				clientsByDevice[deviceId] = list.ToArray();
			}
			else
			{
				clientsByDevice[deviceId] = new MeteringClient[1] { client };
				firstForDevice = true;
			}
		}
		return true;
	}

	public bool AttachWindow(MeteringClient client, out bool lastClientForDevice)
	{
		lastClientForDevice = false;
		KeyValuePair<DeviceId, MeteringClient[]> keyValuePair;
		lock (syncRoot)
		{
			keyValuePair = clientsByDevice.FirstOrDefault((KeyValuePair<DeviceId, MeteringClient[]> p) => p.Value.Contains(client));
			// A default pair with a null key means no device holds the client.
			if (keyValuePair.Key == null)
			{
				return false;
			}
			// Removing the last client drops the device entry instead of keeping an empty array.
			if (keyValuePair.Value.Length == 1)
			{
				clientsByDevice.Remove(keyValuePair.Key);
				lastClientForDevice = true;
			}
			else
			{
				List<MeteringClient> list = keyValuePair.Value.ToList();
				list.Remove(client);
				clientsByDevice[keyValuePair.Key] = list.ToArray();
			}
		}
		return true;
	}

	public MeteringClient[] CopyBuilder()
	{
		lock (syncRoot)
		{
			// Returns every held client once, then empties the map.
			MeteringClient[] result = clientsByDevice.SelectMany((KeyValuePair<DeviceId, MeteringClient[]> pair) => pair.Value).Distinct().ToArray();
			clientsByDevice.Clear();
			return result;
		}
	}

	internal MeteringClient[] RegisterTreeNode(DeviceId device)
	{
		lock (syncRoot)
		{
			if (!clientsByDevice.TryGetValue(device, out var value))
			{
				return null;
			}
			clientsByDevice.Remove(device);
			return value;
		}
	}

	internal MeteringClient[] OpenCondition(DeviceId device)
	{
		lock (syncRoot)
		{
			if (clientsByDevice.TryGetValue(device, out var value))
			{
				return value;
			}
		}
		return null;
	}

	internal MeteringClient[] ResolveOutline()
	{
		lock (syncRoot)
		{
			MeteringClient[] array = clientsByDevice.SelectMany((KeyValuePair<DeviceId, MeteringClient[]> pair) => pair.Value).ToArray();
			// An empty map yields null, not an empty array.
			if (array.Length != 0)
			{
				return array;
			}
		}
		return null;
	}

	private bool ContainsClient(MeteringClient client)
	{
		return clientsByDevice.Values.SelectMany((MeteringClient[] clients) => clients).Any((MeteringClient existing) => ReferenceEquals(existing, client));
	}

	public void EditTextFile()
	{
		EditTextFile(disposing: true);
		GC.SuppressFinalize(this);
	}

	private void EditTextFile(bool disposing)
	{
		// Only the disposing path clears the map; a call with false does nothing.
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
