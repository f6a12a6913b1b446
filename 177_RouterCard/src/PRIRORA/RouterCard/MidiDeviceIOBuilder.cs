namespace PRIRORA.RouterCard
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// A factory for creating the components for MIDI IO.
    /// </summary>
    internal sealed class MidiDeviceIOBuilder :
        MadiDeviceIOBuilder
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="MidiDeviceIOBuilder"/> class.
        /// </summary>
        /// <param name="environment">Microcontroller environment.</param>
        public MidiDeviceIOBuilder(IEnvironment environment)
            : base(environment)
        {}

        /// <summary>
        /// Gets the control signals for MIDI IO.
        /// </summary>
        public override Signals ControlSignals
        {
            // MIDI I/O carries MIDI signals.
            get { return Signals.Midi; }
        }

        /// <summary>
        /// Gets the type ID for MIDI IO.
        /// </summary>
        public override ushort TypeId
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the number of summing bits.
        /// Timing nodes are not summing.
        /// </summary>
        public override uint SummingCount
        {
            // The maximum value marks the I/O as not summing.
            get { return uint.MaxValue; }
        }

        /// <summary>
        /// Gets the system ID for MIDI IO.
        /// </summary>
        /// <param name="ioStyle">The I/O style.</param>
        /// <returns>The system ID.</returns>
        protected override int 
            GetSystemId(RoutingAssignerArgs.IoStyle ioStyle)
        {
            // MIDI uses system ID 1 for sources and destinations alike.
            return 1;
        }
    }
}
