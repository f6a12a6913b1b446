/*
 * Keeps per-device routable audio sources and sinks for Dante transmit and receive channels. They
 * are built when a device appears or its channels become valid, and torn down when the device goes
 * or loses them. Start subscribes to device creation and destruction, and each created device is
 * also watched for HasValidChannelsChanged. All three collections are guarded by m_syncObject. A
 * device is in m_routables exactly when its channel entries were built, which lets repeated build
 * or teardown calls be ignored.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  internal sealed class RoutableAudioSourcesAndDestsAutoBuilder
  {
    private static readonly SeverityTraceSource s_traceSource
      = new SeverityTraceSource("RoutableAudioSourcesAndDestsAutoBuilder");

    private readonly object m_syncObject = new object();
    
    /// <summary>
    /// Devices whose channel entries exist; both build and teardown check this set first.
    /// </summary>
    private readonly HashSet<RoutingDevice> m_routables = new HashSet<RoutingDevice>();

    private readonly Dictionary<TxChannel, BuilderListViewOptions> m_txChannelsToRoutableSources
      = new Dictionary<TxChannel, BuilderListViewOptions>();

    private readonly Dictionary<RxChannel, ImageStackViewOptions> m_rxChannelsToRoutableSinks
      = new Dictionary<RxChannel, ImageStackViewOptions>();

    public RoutableAudioSourcesAndDestsAutoBuilder()
    {
    }

    /// <summary>
    /// No device events are handled until this runs.
    /// </summary>
    public void Start()
    {
      Devices.DeviceCreated += OnDeviceCreated;
      Devices.DeviceDestroyed += OnDeviceDestroyed;
    }

    public bool HasRoutables(RoutingDevice device)
    {
      PriroraAssert.Assert(device != null);
      lock (m_syncObject) return m_routables.Contains(device);
    }

    public bool TryGetRoutables(RoutingDevice device, 
      out Dictionary<TxChannel, IDanteAudioSource> txChannelsToRoutableSources,
      out Dictionary<RxChannel, IDanteAudioDest> rxChannelsToRoutableSinks)
    {
      lock (m_syncObject)
      {
        // HasRoutables takes the same lock again, which works because C# locks are reentrant on
        // the same thread.
        if (HasRoutables(device))
        {
          // The dictionaries are rebuilt from the device's current channels, so a channel with no
          // stored entry maps to whatever GetRoutableSource returns for a miss.
          txChannelsToRoutableSources = device.DeviceTxChannels.AllChannels.ToDictionary(
            txChannel => txChannel, GetRoutableSource);

          rxChannelsToRoutableSinks = device.DeviceRxChannels.AllChannels.ToDictionary(
            rxChannel => rxChannel, GetRoutableSink);

          return true;
        }

        txChannelsToRoutableSources = null;
        rxChannelsToRoutableSinks = null;

        return false;
      }
    }

    public IDanteAudioSource GetRoutableSource(TxChannel txChannel)
    {
      PriroraAssert.Assert(txChannel != null);
      lock (m_syncObject) return m_txChannelsToRoutableSources.TryGetValueOrDefault(txChannel);
    }
    
    public IDanteAudioDest GetRoutableSink(RxChannel rxChannel)
    {
      PriroraAssert.Assert(rxChannel != null);
      lock (m_syncObject) return m_rxChannelsToRoutableSinks.TryGetValueOrDefault(rxChannel);
    }
    
    private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
    {
      e.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
      TryBuildRoutingObjects(e.RoutingDevice);
    }

    /// <summary>
    /// Entries are removed first, and then the handler is detached so that a later channel change
    /// on this device cannot rebuild them.
    /// </summary>
    private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
    {
      TearDownDeviceRoutingObjects(e.RoutingDevice);
      e.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
    }
    
    private void OnHasValidChannelsChanged(object sender, System.EventArgs e)
    {
      if (sender is RoutingDevice device)
      {
        if (device.HasValidChannels) TryBuildRoutingObjects(device);
        else TearDownDeviceRoutingObjects(device);
      }
    }

    /// <summary>
    /// Returns false when the device has no valid channels or was already built, and true only when
    /// new entries were stored. It is public, so it can also be called outside the event handlers.
    /// </summary>
    public bool TryBuildRoutingObjects(RoutingDevice device)
    {
      PriroraAssert.Assert(device != null);

      s_traceSource.TraceEvent(TraceEventType.Information, 0, "{0} called for {1}.",
        nameof(TryBuildRoutingObjects), device);

      if (!device.HasValidChannels) return false;

      lock (m_syncObject)
      {
        if (m_routables.Contains(device))
        {
          s_traceSource.TraceEvent(TraceEventType.Information, 0,
            "Routables have already been registered against {0}.", device);
          return false;
        }

        s_traceSource.TraceEvent(TraceEventType.Information, 0,
          "Registering routables against {0}.", device);

        // The indexer overwrites any entry left for the same channel rather than throwing.
        foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
        {
          m_txChannelsToRoutableSources[txChannel] = new BuilderListViewOptions(txChannel);
        }
        
        foreach (var rxChannel in device.DeviceRxChannels.AllChannels)
        {
          m_rxChannelsToRoutableSinks[rxChannel] = new ImageStackViewOptions(rxChannel);
        }

        m_routables.Add(device);
      }

      return true;
    }

    private void TearDownDeviceRoutingObjects(RoutingDevice device)
    {
      PriroraAssert.Assert(device != null);

      s_traceSource.TraceEvent(TraceEventType.Information, 0,
        $"{nameof(TearDownDeviceRoutingObjects)} called for {device}");

      lock (m_syncObject)
      {
        // A device that was never built, or was already torn down, is ignored.
        if (!m_routables.Contains(device))
        {
          return;
        }

        m_routables.Remove(device);

        foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
        {
          // An entry is removed only when TestMenu returns true for it and null. Otherwise it
          // stays in the map even though the device has left m_routables.
          if (BuilderListViewOptions.TestMenu(m_txChannelsToRoutableSources.TryGetValueOrDefault(txChannel), null)) 
            m_txChannelsToRoutableSources.Remove(txChannel);
        }

        foreach (var rxChannel in device.DeviceRxChannels.AllChannels)
        {
          if (ImageStackViewOptions.TestMenu(m_rxChannelsToRoutableSinks.TryGetValueOrDefault(rxChannel), null)) 
            m_rxChannelsToRoutableSinks.Remove(rxChannel);
        }
      }
    }
  }
}
