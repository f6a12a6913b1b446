/*
 * Tracks which MeteringClient objects are registered for each DeviceId, and every read and change
 * happens under one lock. UnregisterEditor adds a client, refusing one already present under any
 * device, and reports when it is the device's first client; InsertPane removes a client and
 * reports when that leaves its device empty. QuoteOptions and LoadControl take entries out of the
 * map as they return them, while NavigateSolution only reads. Each change builds a new array
 * rather than editing the stored one.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
  internal class FileFactoryStubLoader
  {
    readonly object syncRoot = new object();

    /// <summary>
    /// Key: DeviceId, Value: clients registered for the device
    /// </summary>
    readonly Dictionary<DeviceId, MeteringClient[]> deviceClients = new
      Dictionary<DeviceId, MeteringClient[]>();

    public bool UnregisterEditor(MeteringClient client, out bool deviceAdded)
    {
      deviceAdded = false;

      DeviceId deviceId = client.DeviceId;
      // The object cast makes this a reference null check that ignores any == overload on
      // DeviceId.
      if ((object)deviceId == null)
      {
        throw new System.ArgumentException("Client specifies a null device.",
          "client");
      }

      lock (syncRoot)
      {
        // isRegistered compares by reference, so only this same instance counts as a duplicate.
        if (isRegistered(client))
          return false;

        if (deviceClients.TryGetValue(deviceId, out var existingClients))
        {
          var updatedClients = existingClients.ToList();
          updatedClients.Add(client);
          deviceClients[deviceId] = updatedClients.ToArray();
        }
        else
        {
          deviceClients[deviceId] = new MeteringClient[] {client};
          deviceAdded = true;
        }
      }
      return true;
    }

    public bool InsertPane(MeteringClient client, out bool deviceRemoved)
    {
      deviceRemoved = false;

      lock (syncRoot)
      {
        // Contains uses the element type's default equality. When no array holds the client, this
        // yields the default pair, and its null Key makes the check below return false.
        var entry = deviceClients.FirstOrDefault(
          kvp => kvp.Value.Contains(client));
        DeviceId deviceId = entry.Key;

        if ((object)deviceId == null)
          return false;

        int registeredClients = entry.Value.Length;
        // Example: a device holding [a, b] becomes [b] when a is removed, and removing b then
        // deletes the entry and sets deviceRemoved.
        if (registeredClients == 1)
        {
          // Release this device entirely.
          deviceClients.Remove(deviceId);
          deviceRemoved = true;
        }
        else
        {
          List<MeteringClient> remainingClients = entry.Value.ToList();
          remainingClients.Remove(client);
          deviceClients[deviceId] = remainingClients.ToArray();
        }
      }
      return true;
    }

    public MeteringClient[] LoadControl()
    {
      lock (syncRoot)
      {
        // Distinct collapses clients that compare equal across devices. The map is then emptied,
        // so the caller receives every registration at once.
        MeteringClient[] allClients = deviceClients.SelectMany(entry => entry.Value)
          .Distinct().ToArray();

        deviceClients.Clear();

        return allClients;
      }
    }

    internal MeteringClient[] QuoteOptions(DeviceId deviceId)
    {
      lock (syncRoot)
      {
        if (!deviceClients.TryGetValue(deviceId, out MeteringClient[] clients))
          return null;

        deviceClients.Remove(deviceId);
        return clients;
      }
    }

    internal MeteringClient[] NavigateSolution(DeviceId deviceId)
    {
      lock (syncRoot)
      {
        if (deviceClients.TryGetValue(deviceId, out MeteringClient[] clients))
        {
          // This is the stored array itself; later changes replace it instead of modifying it, so
          // the caller's array keeps its contents.
          return clients;
        }
      }

      return null;
    }

    bool isRegistered(MeteringClient client)
    {
      return deviceClients.Values.SelectMany(clients => clients)
        .Any(candidateClient => object.ReferenceEquals(candidateClient, client));
    }

    public void DisconnectDialog()
    {
      DisconnectDialog(true);
      System.GC.SuppressFinalize(this);
    }

    void DisconnectDialog(bool disposing)
    {
      // A false flag leaves the map untouched.
      if (!disposing) { return; }

      lock (syncRoot)
        deviceClients.Clear();
    }
  }
}
