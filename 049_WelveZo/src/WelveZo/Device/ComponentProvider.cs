/*
 * Switches transmit buffering on or off across every registered device, depending on whether any
 * imported requester currently asks for it. The shared composition part subscribes to each
 * requester's change event, and each event adds that requester to a locked set or removes it. Only
 * when the set moves between empty and non-empty does it call StartBuffering or StopBuffering,
 * passing itself, on each device in DeviceRegistry.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ComponentProvider : ServerBootstrapComponent
    {
        readonly HashSet<IRequestsGlobalRenraTroTxBuffering> activeRequesters =
           new HashSet<IRequestsGlobalRenraTroTxBuffering>();

        [ImportingConstructor]
        ComponentProvider([ImportMany]IEnumerable<IRequestsGlobalRenraTroTxBuffering> requesters)
        {
            // Requested states are not read here, so a requester that is already requesting counts
            // only after its next change event.
            foreach (var source in requesters)
                source.RequestedStateChanged += OnRequestedStateChanged;
        }

        Action<RenraTroDevice> GetDeviceUpdate(bool bufferingRequested)
        {
            if (bufferingRequested)
                return StartBuffering;
            return StopBuffering;
        }

        void UpdateRequester(IRequestsGlobalRenraTroTxBuffering requester)
        {
            lock (this.activeRequesters)
            {
                var wasRequested = this.activeRequesters.Count != 0;

                var change = false;
                if (requester.RequestedState)
                    change = this.activeRequesters.Add(requester);
                else
                    change = this.activeRequesters.Remove(requester);
                // Add and Remove return false for an unchanged state, so a duplicate event changes
                // nothing.
                if (!change)
                    return;

                var isRequested = this.activeRequesters.Count != 0;
                // For example, with two requesters active, one stops and the count goes from 2 to
                // 1, so no device is touched.
                if (wasRequested == isRequested)
                    return;

                var update = this.GetDeviceUpdate(isRequested);

                foreach (var device in DeviceRegistry.Instance.AllDevices)
                    update(device);
            }
        }

        #region Event Handler
        void OnRequestedStateChanged(object sender, EventArgs e)
        {
            this.UpdateRequester((IRequestsGlobalRenraTroTxBuffering) sender);
        }
        #endregion

        void StartBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StartBuffering(this);
        }

        void StopBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StopBuffering(this);
        }
    }
}
