namespace PRIRORA.RouterCard
{
    using PRIRORA.IODevice;
    using PRIRORA.MidiIO;
    using PRIRORA.Severity;

    /// <summary>
    /// Driver for the MIDI input of a device I/O.
    /// </summary>
    internal sealed class MidiInputDriver :
        InputDriverBase
    {
        /// <summary>
        /// The device I/O at the router connector.
        /// </summary>
        private readonly DeviceIO deviceIO;

        /// <summary>
        /// Initialises a new instance of the <see cref="MidiInputDriver"/> class.
        /// </summary>
        /// <param name="deviceIO">The device I/O for the driver.</param>
        /// <param name="trace">The trace source.</param>
        public MidiInputDriver(
            DeviceIO deviceIO,
            SeverityTraceSource trace)
        : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
        }

        /// <summary>
        /// Gets the device I/O at the rack connector.
        /// </summary>
        public DeviceIO DeviceIO
        {
            get { return this.deviceIO; }
        }
    }
}
