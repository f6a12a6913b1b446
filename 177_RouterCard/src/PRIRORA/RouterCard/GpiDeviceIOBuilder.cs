namespace PRIRORA.RouterCard
{
    using System;

    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// A factory for creating the components for GPI IO.
    /// </summary>
    internal sealed class GpiDeviceIOBuilder :
        MadiDeviceIOBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GpiDeviceIOBuilder"/> class.
        /// </summary>
        /// <param name="environment">Microcontroller environment.</param>
        public GpiDeviceIOBuilder(IEnvironment environment)
            : base(environment)
        {}

        /// <summary>
        /// Gets the control signals for GPI IO.
        /// </summary>
        public override Signals ControlSignals
        {
            // GPI I/O carries GPIO signals, while MIDI carries MIDI.
            get { return Signals.Gpio; }
        }

        /// <summary>
        /// Gets the type ID for GPI IO.
        /// </summary>
        public override ushort TypeId
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the number of summing bits.
        /// GPI is not summing.
        /// </summary>
        public override uint SummingCount
        {
            // The maximum value marks the I/O as not summing.
            get { return uint.MaxValue; }
        }

        /// <summary>
        /// Gets the system ID for GPI IO.
        /// </summary>
        /// <param name="ioStyle">The I/O style.</param>
        /// <returns>The system ID.</returns>
        protected override int 
            GetSystemId(RoutingAssignerArgs.IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                // An unset I/O style is an invalid state and fails fast.
                case default(RoutingAssignerArgs.IoStyle):
                    throw new InvalidOperationException();

                case RoutingAssignerArgs.IoStyle.Source:
                    // GPI sources use system ID 6 and GPI destinations use 5.
                    return 6;

                case RoutingAssignerArgs.IoStyle.Destination:
                    return 5;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
