using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Interface used exclusively in Device Profilables and the host drivers that use these profilables to
    /// control options and meters.
    /// </summary>
    public interface IHostsDeviceParameters
    {
        /// <summary>
        /// Shared trace source used within this device
        /// </summary>
        SeverityTraceSource Trace { get; }

        /// <summary>
        /// Flag to indicate whether this parameter is capable of being written to over the network.
        /// </summary>
        bool CanBeWrittenTo { get; }

        /// <summary>
        /// Get the family type of the profilables residing under this host.
        /// </summary>
        Families Family { get; }

        /// <summary>
        /// Get the profilable prefix that is associated with this host
        /// </summary>
        string ParameterNamePrefix { get; }

        /// <summary>
        /// Get the profilable suffix that is associated with this host
        /// </summary>
        string ParameterNameSuffix { get; }
    }
}
