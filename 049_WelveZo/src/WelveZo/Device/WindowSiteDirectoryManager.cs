/*
 * Tracks which imported global buffering requesters currently want transmit buffering, and
 * switches buffering on or off on every registered device's TxBuffer when that set goes from empty
 * to non-empty or back. The constructor subscribes to each requester's RequestedStateChanged
 * event, and each event re-reads that requester's RequestedState and updates the set under a lock.
 */
namespace PRIRORA.WelveZo.Device
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using PRIRORA.WelveZo.Device;
  using PRIRORA.UtilsLib.Platform.Composition;
  using TxBuffering = PRIRORA.WelveZo.Device.TxBuffering;

  /// <summary>
  ///     Responsible for forcing the <see cref="WelveZoImplementation" /> to initialise and thus allow server
  ///     discovery to proceed.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class WindowSiteDirectoryManager : ServerBootstrapComponent
  {
    /// <summary>
    /// Holds the requesters last seen with RequestedState true; a non-zero count means devices
    /// should be buffering.
    /// </summary>
    private readonly HashSet<TxBuffering.IRequestsGlobalRenraTroTxBuffering> activeRequesters =
      new HashSet<TxBuffering.IRequestsGlobalRenraTroTxBuffering>();

    [ImportingConstructor]
    private WindowSiteDirectoryManager([ImportMany] IEnumerable<TxBuffering.IRequestsGlobalRenraTroTxBuffering> requesters)
    {
      foreach (TxBuffering.IRequestsGlobalRenraTroTxBuffering requester in requesters)
      {
        requester.RequestedStateChanged += OnRequestedStateChanged;
      }
    }

    private Action<RenraTroDevice> GetBufferingAction(bool buffering)
    {
      if (buffering)
      {
        return StartBuffering;
      }

      return StopBuffering;
    }

    private void UpdateRequester(TxBuffering.IRequestsGlobalRenraTroTxBuffering requester)
    {
      lock (activeRequesters)
      {
        bool wasBuffering = activeRequesters.Count != 0;

        if (requester.RequestedState)
        {
          // A repeated true or false from the same requester leaves the set unchanged and returns
          // here, so devices are not told twice.
          if (!activeRequesters.Add(requester))
          {
            return;
          }
        }
        else if (!activeRequesters.Remove(requester))
        {
          return;
        }

        bool isBuffering = activeRequesters.Count != 0;
        // Only transitions reach the devices: a second requester joining (count 1 to 2) returns
        // here, while the first joining (0 to 1) starts buffering.
        if (wasBuffering == isBuffering)
        {
          return;
        }

        Action<RenraTroDevice> action = GetBufferingAction(isBuffering);

        // Devices are updated while the lock is still held, so changes from concurrent events
        // reach them one at a time, in order.
        foreach (RenraTroDevice device in DeviceRegistry.Instance.AllDevices)
        {
          action.Invoke(device);
        }
      }
    }

    private void OnRequestedStateChanged(object sender, EventArgs e)
    {
      UpdateRequester((TxBuffering.IRequestsGlobalRenraTroTxBuffering)sender);
    }

    private void StartBuffering(RenraTroDevice device)
    {
      device.TxBuffer.StartBuffering(this);
    }

    private void StopBuffering(RenraTroDevice device)
    {
      device.TxBuffer.StopBuffering(this);
    }
  }
}
