/*
 * Drives a network domain's GPO outputs by copying GPIO states onto boolean device parameters. The
 * constructor sizes the base by the parameter count, keeps the device and parameters, and attaches
 * the parameters to the device. UpdateHardware walks the non-null entries of States.GpioList, maps
 * each GPIO number to a parameter slot and requests that parameter be set true or false. Index
 * reports the owning domain's index.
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
    /// <summary>
    ///     Services GPO emulator for a network domain.
    /// </summary>
    internal sealed class SymbolServiceActivityService
        : OutputDriverBase
    {
        private readonly DeviceIO device;
        private readonly DeviceParameter<bool>[] gpoParameters;

        /// <param name="domain">The network domain device</param>
        /// <param name="parameters">GPO parameters</param>
        public SymbolServiceActivityService(DeviceIO domain,
                                                    DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            device = domain;
            gpoParameters = parameters;

            // attach all parameters so that hardware controller is
            // notified when they are ready
            domain.AttachParameters(
                parameters.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO ReduceSymbol
        {
            get { return device; }
        }

        public override int Index
        {
            // NetIO must be a Domain, otherwise this cast throws.
            get { return ((Domain)ReduceSymbol.NetIO).Index; }
        }

        protected override void UpdateHardware()
        {
            foreach (var item in States.GpioList.WhereNotNull())
            {
                // GPIO numbers are 1-based: number 1 maps to parameter 0, and numbers outside 1 to
                // Length fail the check below and are skipped.
                int index = item.Number - 1;
                if (index >= 0 &&
                    index < gpoParameters.Length)
                {
                    // Any status other than On requests false.
                    gpoParameters[index].RequestSet(
                        item.Status == Gpio.State.On);
                }
            }
        }
    }
}
