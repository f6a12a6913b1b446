using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface that contains information about the environment the iDevice runs in
    /// </summary>
    public interface ISpecifiesLocalHostEnvironment
    {
        /// <summary>
        /// Local ID of this instance.
        /// </summary>
        HostID LocalHostId { get; }

        /// <summary>
        /// Get the status of the device's sample rate.
        /// </summary>
        /// <remarks>
        /// This parameter is not subjected to the DeviceRespourceReserver.
        /// </remarks>
        SampleRateStatus SampleRateStatus { get; }
    }
}
