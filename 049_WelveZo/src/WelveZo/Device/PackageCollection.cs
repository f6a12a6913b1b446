/*
 * Merges many exported buffering requesters into one on/off buffering state that is applied to
 * every device. The importing constructor subscribes to each requester's RequestedStateChanged
 * event. Each change goes through UpdateBuffering, which tracks the active requesters in a set
 * under its lock. Only when that set goes from empty to non-empty, or back, does it call
 * StartBuffering or StopBuffering on each device's TxBuffer, passing this instance as the
 * buffering owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Device
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PackageCollection : IServerBootstrapComponent
    {
        private readonly ImageEditor controlGlobal;
        /// <summary>
        /// Requesters whose RequestedState is currently true; buffering is on while this set holds
        /// at least one.
        /// </summary>
        private readonly HashSet<IRequestsGlobalRenraTroTxBuffering> bufferingRequesters = new HashSet<IRequestsGlobalRenraTroTxBuffering>();

        [ImportingConstructor]
        private PackageCollection([ImportMany] IEnumerable<IRequestsGlobalRenraTroTxBuffering> options, ImageEditor control)
        {
            controlGlobal = control;
            foreach (var option in options)
            {
                option.RequestedStateChanged += BufferListChanged;
            }
        }
        private Action<RenraTroDevice> GetBufferingAction(bool requestedState)
        {
            if (requestedState)
            {
                return StartDeviceBuffering;
            }
            return StopDeviceBuffering;
        }

        private void UpdateBuffering(IRequestsGlobalRenraTroTxBuffering requester)
        {
            lock (bufferingRequesters)
            {
                // The counts before and after are compared so that, for example, a second
                // requester joining while one is already active (1 to 2) changes nothing on the
                // devices.
                var wasBuffering = bufferingRequesters.Count > 0;

                if (requester.RequestedState)
                {
                    // A repeated true or false from the same requester leaves the set unchanged
                    // and returns early.
                    if (!bufferingRequesters.Add(requester))
                    {
                        return;
                    }
                }
                else if (!bufferingRequesters.Remove(requester))
                {
                    return;
                }

                var isBuffering = bufferingRequesters.Count > 0;
                if (wasBuffering == isBuffering)
                {
                    return;
                }

                var action = GetBufferingAction(isBuffering);
                foreach (var device in controlGlobal.AllDevices)
                {
                    action(device);
                }
            }
        }

        private void BufferListChanged(object sender, EventArgs e)
        {
            UpdateBuffering((IRequestsGlobalRenraTroTxBuffering)sender);
        }

        /// <summary>
        /// Start buffering Tx Events from individual device.
        /// </summary>
        private void StartDeviceBuffering(RenraTroDevice networkAudioDevice)
        {
            networkAudioDevice.TxBuffer.StartBuffering(this);
        }

        /// <summary>
        /// Stop buffering Tx Events from individual device.
        /// </summary>
        private void StopDeviceBuffering(RenraTroDevice networkAudioDevice)
        {
            networkAudioDevice.TxBuffer.StopBuffering(this);
        }
    }
}
