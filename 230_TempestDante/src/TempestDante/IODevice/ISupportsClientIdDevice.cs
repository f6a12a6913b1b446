using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IONetworkPlugIn.DeviceAlgo;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;




namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Indicates that an object uses a DanteClientId.
    /// </summary>
    interface ISupportsClientIdDevice
    {
        /// <summary>
        /// Called when the specified <paramref name="client"/> is being disconnected (permanently).
        /// Call <see cref="Client.Release"/>.
        /// </summary>
        /// <param name="client">The client being disconnected.</param>
        void DisconnectClient(Client client);
    }
}
