/*
 * Connects arrays of boolean device parameters to GPIO drivers. The input driver attaches its
 * parameters to a device IO, rebuilds a numbered GPIO collection whenever any parameter reports a
 * new value, and passes it to ApplyStates. The output driver attaches its parameters and, in
 * UpdateHardware, writes each requested GPIO state to the parameter at that number. GPIO numbers
 * are one-based and map to array positions by subtracting one. Both drivers take their Index from
 * the device IO's network IO.
 */
using System;

using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.GpiIO;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class GpioInputDriver : PRIRORA.GpiIO.InputDriverBase
    {
        private readonly PRIRORA.IODevice.DeviceIO controlIO;
        private readonly PRIRORA.IODevice.Parameter.DeviceParameter<bool>[] gpios;

        public DeviceIO ControlIO
        {
            get { return controlIO; }
        }

        public override int Index
        {
            get { return ControlIO.NetIO.Index; }
        }
        
        /// <summary>
        /// The base is sized from gpios.Length, so gpios must not be null, and the parameters are
        /// attached to the device IO before any value handler is subscribed.
        /// </summary>
        public GpioInputDriver(DeviceIO controlIO, PRIRORA.IODevice.Parameter.DeviceParameter<bool>[] gpios)
            : base(gpios.Length)
        {
            this.controlIO = controlIO;
            this.gpios = gpios;
            controlIO.AttachParameters(gpios.Cast<PRIRORA.IODevice.Parameter.DeviceParameter>().ToArray());
            foreach (var gpio in this.gpios)
            {
                // Every parameter shares one handler, so a change to any single GPIO rebuilds and
                // applies the states of all of them.
                gpio.ValueUpdated += ProcessCondition;
            }
        }

        private void ProcessCondition(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
        {
            ApplyStates(BuildStates());
        }

        private PRIRORA.NetworkTypes.GpioLib.GpioCollection BuildStates()
        {
            // Numbers come from array position: the parameter at index 0 becomes GPIO 1, and index
            // 2 becomes GPIO 3.
            return new PRIRORA.NetworkTypes.GpioLib.GpioCollection(gpios
                .Select(gpio => gpio.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.On : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Off)
                .Select((state, index) => new PRIRORA.NetworkTypes.GpioLib.Gpio(index + 1, state)).ToList());
        }
    }

    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        private readonly PRIRORA.IODevice.DeviceIO controlIO;
        private readonly PRIRORA.IODevice.Parameter.DeviceParameter<bool>[] gpios;

        public DeviceIO ControlIO
        {
            get { return controlIO; }
        }

        public override int Index
        {
            get { return ControlIO.NetIO.Index; }
        }

        public GpioOutputDriver(PRIRORA.IODevice.DeviceIO controlIO, PRIRORA.IODevice.Parameter.DeviceParameter<bool>[] gpios)
            : base(gpios.Length)
        {
            this.controlIO = controlIO;
            this.gpios = gpios;
            controlIO.AttachParameters(gpios.Cast<PRIRORA.IODevice.Parameter.DeviceParameter>().ToArray());
        }

        protected override void UpdateHardware()
        {
            // Null entries in the requested list are skipped.
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                var index = gpio.Number - 1;
                // Numbers outside 1 to gpios.Length are ignored; with 4 parameters, GPIO 0 or GPIO
                // 5 is dropped instead of throwing.
                if (index >= 0 && index < gpios.Length)
                {
                    // Any status other than On requests false.
                    gpios[index].RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.On);
                }
            }
        }
    }

    internal enum ParameterId
    {
        Id0 = 0,

        Id1 = 1,

        Id2 = 2,
        Id3 = 3,
        Id4 = 4,
        Id5 = 5,
        Id6 = 6,
        Id7 = 7,
        Id8 = 8,
        Id9 = 9,
        Id10 = 10,
        Id11 = 11,
        Id12 = 12,
        Id13 = 13,

        Id20 = 20,

        Id30 = 30,

        Id95 = 95,

        Id110 = 110,

        Id189 = 189,

        Id190 = 190,

        Id510 = 510,

        Id830 = 830,
    }
}
