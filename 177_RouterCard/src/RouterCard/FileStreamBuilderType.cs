namespace RouterCard
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.MidiIO;
    using PRIRORA.Severity;

    /// <summary>
    ///     Router card MIDI input driver for a device.
    /// </summary>
    internal sealed class FileStreamBuilderType : InputDriverBase
    {
        private readonly DeviceIO device;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public FileStreamBuilderType(DeviceIO device, SeverityTraceSource trace)
            : base((int)((Domain)device.NetIO).Index, trace)
        {
            this.device = device;
        }

        /// <summary>
        /// Exposes the same device passed to the constructor.
        /// </summary>
        public DeviceIO SortAssistant => this.device;
    }
}
