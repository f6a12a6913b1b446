/*
 * Keeps one audio source object per transmit channel and one destination object per receive
 * channel for each routing device whose channels are valid, and looks them up by channel.
 * Initialise subscribes to device creation and destruction. Creation hooks the device's
 * channel-validity event and builds the objects; destruction tears them down and unhooks. A
 * validity change later rebuilds or tears down. The devices set and both channel maps share one
 * lock, and the set records which devices currently have objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Interop;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  internal sealed class RouteManager
  {
    /// <summary>
    /// Guards the devices set and both maps together, so a device's membership and its channel
    /// entries change in one locked step.
    /// </summary>
    private readonly object objectLock = new object();
    /// <summary>
    /// Devices whose channel objects are registered; checked first so a second build or teardown
    /// for the same device does nothing.
    /// </summary>
    private readonly HashSet<RoutingDevice> devices = new HashSet<RoutingDevice>();
    private readonly Dictionary<RxChannel, CidAdvertiser> cidAdvertisers = new Dictionary<RxChannel, CidAdvertiser>();
    private readonly Dictionary<TxChannel, HowieTech> howieTechMap = new Dictionary<TxChannel, HowieTech>();

    private static readonly SeverityTraceSource Logger = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");
    
    /////////////////////////////////////////////////////////////////////////

    public RouteManager()
    {
    }

    /////////////////////////////////////////////////////////////////////////

    public void Initialise()
    {
      // Nothing is built automatically until this runs, though TryBuildRoutingObjectsForDevice can
      // still be called directly.
      Devices.DeviceCreated += DeviceCreated;
      Devices.DeviceDestroyed += DeviceDestroyed;
    }

    /////////////////////////////////////////////////////////////////////////

    public bool IsWithinDevices (RoutingDevice device)
    {
      PriroraAssert.Assert(device != null);

      lock (objectLock)
      {
        return devices.Contains(device);
      }
    }

    /////////////////////////////////////////////////////////////////////////

    public IDanteAudioSource GetSourceForDevice (TxChannel sourceChannel)
    {
      PriroraAssert.Assert(sourceChannel != null);

      lock (objectLock)
      {
        // Returns null when the channel has no entry, for example when its device was torn down or
        // never had valid channels.
        return howieTechMap.TryGetValueOrDefault(sourceChannel, null);
      }
    }

    /////////////////////////////////////////////////////////////////////////

    public IDanteAudioDest GetDestForDevice (RxChannel destChannel)
    {
      PriroraAssert.Assert(destChannel != null);

      lock (objectLock)
      {
        return cidAdvertisers.TryGetValueOrDefault(destChannel, null);
      }
    }

    /////////////////////////////////////////////////////////////////////////

    private void DeviceCreated (object sender, RoutingDeviceEventArgs evt)
    {
      // The handler is attached before building, so a device that is not yet valid is built later
      // when its validity changes.
      evt.RoutingDevice.HasValidChannelsChanged += DeviceSuspended;

      TryBuildRoutingObjectsForDevice(evt.RoutingDevice);
    }

    /////////////////////////////////////////////////////////////////////////

    private void DeviceDestroyed (object sender, RoutingDeviceEventArgs evt)
    {
      // Objects are torn down before the handler is detached; teardown does nothing if the device
      // was already removed on suspension.
      TearDownDeviceRoutingObjects(evt.RoutingDevice);

      evt.RoutingDevice.HasValidChannelsChanged -= DeviceSuspended;
    }

    /////////////////////////////////////////////////////////////////////////

    private void DeviceSuspended (object sender, EventArgs e)
    {
      // Only RoutingDevice senders are handled; any other sender is ignored.
      if (sender is RoutingDevice device)
      {
        if (device.HasValidChannels)
          TryBuildRoutingObjectsForDevice(device);
        else
          TearDownDeviceRoutingObjects(device);
      }
    }

    /////////////////////////////////////////////////////////////////////////

    public bool TryBuildRoutingObjectsForDevice (RoutingDevice device)
    {
      PriroraAssert.Assert(device != null);

      Logger.TraceEvent(TraceEventType.Information, 0,
          $"TryBuildRoutingObjects called for {device}.");

      // Checked outside the lock: an invalid device returns false and registers nothing.
      if (!device.HasValidChannels)
      {
        return false;
      }

      lock (objectLock)
      {
        if (devices.Contains(device))
        {
          Logger.TraceEvent(TraceEventType.Information, 0,
              $"Routables have already been registered against {device}.");

          return false;
        }

        Logger.TraceEvent(TraceEventType.Information, 0,
            $"Registering routables against {device}.");

        foreach (TxChannel ch in device.DeviceTxChannels.AllChannels)
        {
          // Assigning through the indexer overwrites an existing entry for the same channel
          // instead of throwing on a duplicate key.
          howieTechMap[ch] = new HowieTech(ch);
        }

        foreach (RxChannel ch in device.DeviceRxChannels.AllChannels)
        {
          cidAdvertisers[ch] = new CidAdvertiser(ch);
        }

        // The device is marked only after both of its channel maps are filled, all under the same
        // lock.
        devices.Add(device);
      }

      return true;
    }

    /////////////////////////////////////////////////////////////////////////

    private void TearDownDeviceRoutingObjects (RoutingDevice device)
    {
      PriroraAssert.Assert(device != null);

      Logger.TraceEvent(TraceEventType.Information, 0,
          $"{nameof(TearDownDeviceRoutingObjects)} called for {device}");

      lock (objectLock)
      {
        // An unknown or already torn-down device returns at once, so overlapping suspension and
        // destruction calls are harmless.
        if (!devices.Contains(device))
        {
          return;
        }

        devices.Remove(device);

        foreach (TxChannel ch in device.DeviceTxChannels.AllChannels)
        {
          // Null is passed when the channel has no entry. The entry is removed only when
          // FreePlugin returns true, so a false result leaves the object mapped even though the
          // device is no longer in the set.
          if (HowieTech.FreePlugin(howieTechMap.TryGetValueOrDefault(ch, null), null))
          {
            howieTechMap.Remove(ch);
          }
        }

        foreach (RxChannel ch in device.DeviceRxChannels.AllChannels)
        {
          if (CidAdvertiser.FreePlugin(cidAdvertisers.TryGetValueOrDefault(ch, null), null))
          {
            cidAdvertisers.Remove(ch);
          }
        }
      }
    }
  }
}
