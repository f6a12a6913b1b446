/*
 * Event data wrapping a DanteConnectDeviceStatus; the reference is fixed, but the status object's
 * own properties stay settable.
 */
using System;

namespace PRIRORA.NetworkTypes.IODevice {
    public class DanteConnectDeviceStatusEventArgs : EventArgs{
        public DanteConnectDeviceStatusEventArgs(DanteConnectDeviceStatus danteConnectDeviceStatus){
            DanteConnectDeviceStatus = danteConnectDeviceStatus;
        }

        public DanteConnectDeviceStatus DanteConnectDeviceStatus { get; }
    }
}
