namespace RouterCard
{
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;

    using PRIRORA.NetworkTypes.GpioLib;

    using PRIRORA.GpiIO;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class that implements a Gpio output card.
    /// </summary>
    /// <remarks>
    /// Class parameters must be set up first before working.  The easiest way
    /// to do this is pass in a collection of array parameters that define the
    /// names of the ports on the card.
    /// </remarks>
    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        /// <summary>
        /// Reference to the interface implementing the Gpio parameter array by
        /// reference.
        /// </summary>
        private readonly DeviceIO netIo;

        /// <summary>
        /// The parameters that we'll use to control the Gpio ports.
        /// </summary>
        private readonly DeviceParameter<bool>[] outputParameters;

        /// <summary>
        /// Create a new <see cref="GpioOutputDriver"/>
        /// </summary>
        /// <param name="netIo">
        /// Interface implementing the GpioBase parameter arrays by reference.
        /// </param>
        /// <param name="parameterArrays">
        /// Collection of parameters that we'll use to control the Gpio ports.
        /// </param>
        public GpioOutputDriver(DeviceIO netIo, DeviceParameter<bool>[] parameterArrays)
            : base(parameterArrays.Length)
        {
            this.netIo = netIo;
            this.outputParameters = parameterArrays;

            // Attaching at construction lets the RequestSet calls in UpdateHardware reach the
            // hardware.
            this.netIo.AttachParameters(parameterArrays.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO Device
        {
            get { return this.netIo; }
        }

        public override int Index
        {
            get
            {
                // This cast assumes the device's NetIO is a Domain; any other type throws here.
                return ((Domain)Device.NetIO).Index;
            }
        }

        /// <summary>
        /// Update hardwarwe from the virtual machine.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Update the outs.  The port assignments are 1 based.
            foreach (var state in this.States.GpioList.WhereNotNull())
            {
                // Adjust the port to be a 0 based array reference.
                var port = state.Number - 1;

                // We'll ignore port requests outside of our range.
                if (port < 0 || port >= this.outputParameters.Length)
                {
                    // Out of range numbers, including 0 and negatives, are skipped silently so one
                    // bad request does not stop the remaining ports from updating.
                    continue;
                }

                // Just update the value
                this.outputParameters[port].RequestSet(state.Status == Gpio.State.High);
            }
        }
    }
}
