/*
 * Sets an array of boolean device parameters from GPIO states. The constructor attaches every
 * parameter to the device. UpdateHardware then sets each parameter from the GPIO whose 1-based
 * number matches its position in the array.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class AddinStackMethodTree : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] outputParameters;

         /// <summary>
         /// The base is sized to the parameter count.
         /// </summary>
         public AddinStackMethodTree(DeviceIO device, DeviceParameter<bool>[] parameters) : base(parameters.Length)
         {
             deviceIO = device;
             outputParameters = parameters;
             device.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
         }
        public DeviceIO ConnectAction => deviceIO;
        public override int Index => ((Domain) ConnectAction.NetIO).Index;

        protected override void UpdateHardware()
        {
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO 1 maps to parameter 0, and numbers outside 1 to Length are skipped.
                var parameterIndex = gpio.Number - 1;
                if (parameterIndex < 0 || parameterIndex >= outputParameters.Length)
                    continue;
                // Any state other than High requests false.
                outputParameters[parameterIndex].RequestSet(gpio.Status == Gpio.State.High);
            }
        }
    }
}
