using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;

namespace RouterCard
{
    /// <summary>
    /// MIDI <see cref="InputDriverBase"/> implementation for a Madi device I/O.
    /// </summary>
    sealed internal class FileTokenActivityService : InputDriverBase
    {
        #region Fields

        private readonly DeviceIO deviceIO;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTokenActivityService"/> class.
        /// </summary>
        /// <param name="deviceIO">The device I/O.</param>
        /// <param name="trace">The trace.</param>
        public FileTokenActivityService(DeviceIO deviceIO, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
        }

        #endregion

        /// <summary>
        /// Gets the device I/O.
        /// </summary>
        /// <value>
        /// The device I/O.
        /// </value>
        public DeviceIO ReduceSymbol
        {
            // This only exposes the device I/O; the driver itself holds no other state.
            get { return deviceIO; }
        }
    }
}
