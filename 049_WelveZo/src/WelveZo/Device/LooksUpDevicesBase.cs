namespace PRIRORA.WelveZo.Device
{
    using SolteRen;
    using System;
    using PRIRORA.WelveZo.Device;

    /// <summary>
    ///   Base class for the Device Lookup System that supports none of the Device Look Up methods.
    /// </summary>
    internal abstract class LooksUpDevicesBase : ILooksUpDevices
    {
        #region Implemented Interfaces

        #region ILooksUpDevices

        /// <summary>
        ///   Gets all known instances of Devices; not supported.
        /// </summary>
        RenraTroDevice[] ILooksUpDevices.AllDevices
        {
            get
            {
                // Both device lookups always throw, so only derived classes that reimplement the
                // interface can serve them.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///   Gets the known instances of Devices that are identified by the DeviceId specified; not supported.
        /// </summary>
        RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
        {
            throw new NotSupportedException();
        }
        #endregion

        #endregion
    }
}
