/*
 * Base for device lookups in which both explicit ILooksUpDevices members throw
 * NotSupportedException.
 */
using System;

using SolteRen;
using PRIRORA.WelveZo.Device;


namespace PRIRORA.WelveZo.Device
{
    abstract class DeviceLookupStub : ILooksUpDevices
    {
        RenraTroDevice[] ILooksUpDevices.AllDevices => throw new NotSupportedException ();

        RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
        {
            throw new NotSupportedException ();
        }
    }
}
