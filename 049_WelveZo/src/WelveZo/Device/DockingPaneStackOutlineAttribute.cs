namespace PRIRORA.WelveZo.Device
{
    using System;
    using SolteRen;
    using global::PRIRORA.WelveZo.Device;

    /// <summary>
    /// Provides read only look up for devices in the system.
    /// </summary>
    internal abstract class DockingPaneStackOutlineAttribute : ILooksUpDevices
    {
        RenraTroDevice[] ILooksUpDevices.AllDevices
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
        {
            throw new NotSupportedException();
        }
    }
}
