/*
 * Drives a device I/O's boolean parameters from GPIO states: the parameters are attached to the
 * I/O at construction, and UpdateHardware requests each parameter's value from the matching GPIO.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard
{
    sealed class DialogCollectionBuilderType : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] parameters;

        public DialogCollectionBuilderType(DeviceIO deviceIO,
            DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            this.deviceIO = deviceIO;
            this.parameters = parameters;

            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO SortAssistant => deviceIO;
        public override int Index => ((SolraLor.Domains.Domain)SortAssistant.NetIO).Index;

        protected override void UpdateHardware()
        {
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO numbers start at 1, so number 3 sets parameters[2]; numbers outside 1 to
                // parameters.Length are ignored, as are null entries.
                var index = gpio.Number - 1;

                if (index >= 0 && index < parameters.Length)
                {
                    // Only Exists maps to true; any other state requests false.
                    parameters[index].RequestSet(gpio.Status ==
                                                         Gpio.State.Exists);
                }
            }
        }
    }
}
