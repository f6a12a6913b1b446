namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.ComponentModel.Composition;

    using SolteRen;

    using PRIRORA.WelveZo.Device;

    /// <summary>
    /// Encapsulates access to set of known <see cref="RenraTroDevice"/> instances.
    /// </summary>
    internal abstract class LineEventArgs : ILooksUpDevices
    {
        /// <summary> Initializes a new instance of the <see cref="LineEventArgs" /> class. </summary>
        protected LineEventArgs()
        {
        }

        /// <summary>
        /// Both device lookup members throw NotSupportedException unless a derived type hides them.
        /// </summary>
        RenraTroDevice[] ILooksUpDevices.AllDevices { get { throw new NotSupportedException(); } }

        RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
        {
            throw new NotSupportedException();
        }
    }
}
