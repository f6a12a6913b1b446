using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using SolteRen;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// An interface for serving metering to clients.
    /// </summary>
    public interface IServesMetering : IDisposable
    {
        /// <summary>
        /// Start the source with autodetection
        /// </summary>
        void Start();
        /// <summary>
        /// Stops the source, device discovery continues to run, and the device remain in the device list.
        /// </summary>
        void Stop();
        /// <summary>
        /// Removes the device from the devices list but not from the watch list. Will often be rediscovered if its data continues to be available.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        void RemoveDevice(DeviceId deviceId);
    }

    /// <summary>
    /// An interface for serving metering to clients.
    /// </summary>
    /// <typeparam name="TMeteringClient">The type of the metering client.</typeparam>
    /// <seealso cref="System.IDisposable" />
    public interface IServesMetering<TMeteringClient> : IServesMetering
    {
        /// <summary>
        /// Connects the client.
        /// </summary>
        /// <param name="meteringClient">The metering client.</param>
        /// <returns>Returns true if the client was connected for metering.</returns>
        bool ConnectClient(TMeteringClient meteringClient);
        /// <summary>
        /// Disconnects the client.
        /// </summary>
        /// <param name="client">The client.</param>
        void DisconnectClient(TMeteringClient client);
    }
}
