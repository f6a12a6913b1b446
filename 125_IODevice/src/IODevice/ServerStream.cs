using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Exceptions;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides parameter realization for remote devices
    /// </summary>
    public sealed class ServerStream : EmulatorQueue
    {
        #region Construction
        /// <summary>
        /// Borrows the trace source of the given device; that device must not be null.
        /// </summary>
        public ServerStream(DeviceInvoker networkDevice)
        {
            Trace = networkDevice.Trace;
        }
        #endregion

        #region Imports
        #endregion

        #region Attributes
        #endregion

        #region ISettingsListener Properties

        /// <summary>
        /// Get/set trace source for device
        /// </summary>
        public SeverityTraceSource Trace { get; private set; }

        /// <summary>
        /// Determine if this device's network is exclusively assigned
        /// </summary>
        public bool JoinVector { get { return false; } }
        #endregion
    }
}
