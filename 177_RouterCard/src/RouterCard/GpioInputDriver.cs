namespace RouterCard
{
    using System.Linq;

    using PRIRORA.SolraLor;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Domains;

    using PRIRORA.NetworkTypes.GpioLib;

    using PRIRORA.GpiIO;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///   Class that implements a Gpio input card.
    /// </summary>
    /// <remarks>
    ///   Class parameters must be set up first before working.  The
    ///   easiest way to do this is pass in a collection of array
    ///   parameters that define the names of the ports on the card.
    /// </remarks>
    internal sealed class GpioInputDriver : InputDriverBase
    {
        /// <summary>
        ///   Reference to the interface implementing the Gpio parameter
        ///   array by reference.
        /// </summary>
        private readonly DeviceIO netIo;

        /// <summary>
        ///   The parameters that report the states of the input ports.
        /// </summary>
        private readonly DeviceParameter<bool>[] inputParameters;

        /// <summary>
        ///   Create a new <see cref="GpioInputDriver"/>
        /// </summary>
        /// <param name="netIo">
        ///   Interface implementing the GpioBase parameter arrays by
        ///   reference.
        /// </param>
        /// <param name="parameterArrays">
        ///   Collection of parameters that report the states of the
        ///   input ports.
        /// </param>
        public GpioInputDriver(DeviceIO netIo, DeviceParameter<bool>[] parameterArrays)
            : base(parameterArrays.Length)
        {
            // The base is sized from the parameter count, so a null array fails in the base call
            // before this line runs.
            this.netIo = netIo;
            this.inputParameters = parameterArrays;

            // The parameters are attached to the device before the update handlers are hooked, so
            // every parameter is registered with the device by the time a handler can run.
            netIo.AttachParameters(parameterArrays.Cast<DeviceParameter>().ToArray());
            
            foreach (var parameter in this.inputParameters)
            {
                // Handlers are never detached, so the parameters keep this driver reachable for as
                // long as they live.
                parameter.ValueUpdated += this.OnParameterValueUpdated;
            }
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
        ///   Handle input parameter updates from the hardware.
        /// </summary>
        /// <param name="sender">
        ///   Reference to object raising the event.
        /// </param>
        /// <param name="e">
        ///   event parameters.
        /// </param>
        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            // Any single port change rebuilds and applies the full set of states, so every port is
            // reported each time, not only the one that changed.
            this.ApplyStates(this.GetStates());
        }

        /// <summary>
        ///   Builds the current port states from the input parameters.
        /// </summary>
        /// <returns>
        ///   The <see cref="GpioCollection" />.
        /// </returns>
        private GpioCollection GetStates()
        {
            // Port numbers are 1 based and follow array order, so the first parameter becomes port
            // 1; for three parameters reading true, false, true this gives 1 High, 2 Low, 3 High.
            return new GpioCollection(this.inputParameters.Select(c => c.FormattedValue ? Gpio.State.High : Gpio.State.Low).Select((v, i) => new Gpio(i + 1, v)).ToList());
        }
    }
}
