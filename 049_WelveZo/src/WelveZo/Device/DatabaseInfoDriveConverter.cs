/*
 * Implements the device lookup interface explicitly, with both AllDevices and GetDevices throwing
 * NotSupportedException, so any subclass used as ILooksUpDevices fails on either call.
 */
using System;
using SolteRen;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    internal abstract class DatabaseInfoDriveConverter : ILooksUpDevices
    {
        #region ILooksUpDevices

        RenraTroDevice[] ILooksUpDevices.AllDevices
        {
            get { throw new NotSupportedException(); }
        }

        RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
        {
            throw new NotSupportedException();
        }

        #endregion ILooksUpDevices
    }
}
