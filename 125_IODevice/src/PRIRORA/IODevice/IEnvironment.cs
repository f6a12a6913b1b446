using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Environment for device drivers to communicate with each other and external agents
    /// </summary>
    public interface IEnvironment
    {
        /// <summary>
        /// Container for global host system services
        /// </summary>
        Container Services { get; }
    }
}
