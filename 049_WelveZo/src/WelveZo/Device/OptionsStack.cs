using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
  /// <summary>
  /// Shared so that every configurator reports to one set of requesters and devices are switched by
  /// a single owner.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class OptionsStack : IServerBootstrapComponent
  {
    private readonly StubEventArgs _serverModelList;

    /// <summary>
    /// Holds only configurators currently asking for buffering; it also serves as the lock for
    /// every update.
    /// </summary>
    private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> _requestsGlobal =
      new HashSet<IRequestsGlobalRenraTroTxBuffering>();

    /// <summary>
    /// Subscribes to each imported configurator once; a configurator that is already requesting is
    /// not counted until it raises its first change.
    /// </summary>
    [ImportingConstructor]
    private OptionsStack([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> configuratorsRequestingGlobal,
                         StubEventArgs serverModelList)
    {
      _serverModelList = serverModelList;

      foreach (var configurator in configuratorsRequestingGlobal)
        configurator.RequestedStateChanged += On_RequestedStateChanged;
    }

    /// <summary>
    /// Picks the action once so every device gets the same transition within one update.
    /// </summary>
    private Action<RenraTroDevice> ApplySetting(bool newValue)
    {
      if (newValue)
        return StartBuffering;
      else
        return StopBuffering;
    }

    private void UpdateRequested(IRequestsGlobalRenraTroTxBuffering configurator)
    {
      // Ensure thread safety
      lock (_requestsGlobal)
      {
        // Whether or not we were in the state where at least one config stated they wanted buffering before this event.
        var oldRequested = _requestsGlobal.Any();

        // A repeated true or false from the same configurator leaves the set unchanged and
        // returns, so devices are never told twice.
        if (configurator.RequestedState)
        {
          // Add it to list of configs in requesting..
          if (!_requestsGlobal.Add(configurator))
          {
            // nothing changed, bail.
            return;
          }
        }
        else
        {
          // Try to remove from the list of configs requesting..
          if (!_requestsGlobal.Remove(configurator))
          {
            // nothing changed, bail.
            return;
          }
        }

        // Whether or not someone now requests buffering
        var newRequested = _requestsGlobal.Any();

        // If the state of requesting buffering hasn't changed, return
        if (oldRequested == newRequested) return;

        // Only the edge counts: with two requesters, dropping one leaves the set non-empty and
        // nothing is sent.
        var changeDelegate = ApplySetting(newRequested);
        foreach (var device in _serverModelList.AllDevices)
          changeDelegate(device);
      }
    }

    private void On_RequestedStateChanged(object sender, EventArgs e)
    {
      UpdateRequested((IRequestsGlobalRenraTroTxBuffering)sender);
    }

    private void StartBuffering(RenraTroDevice device)
    {
      // Passes this instance as the requester so its start and stop are matched on the buffer.
      device.TxBuffer.StartBuffering(this);
    }

    private void StopBuffering(RenraTroDevice device)
    {
      device.TxBuffer.StopBuffering(this);
    }
  }
}
