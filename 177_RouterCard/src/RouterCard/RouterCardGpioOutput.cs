/*
 * Drives a set of boolean device parameters from incoming GPIO states. The constructor attaches
 * the parameters to the device I/O. UpdateHardware, an override of the output driver base, maps
 * each GPIO in States to the parameter at its number minus one and requests that the parameter be
 * set to whether the GPIO is Set.
 */
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class RouterCardGpioOutput : OutputDriverBase
    {
        private readonly PRIRORA.IODevice.DeviceIO m_NavigateFunction;
        private readonly DeviceParameter<bool>[] m_Parameters;

        /// <summary>
        /// The parameter count is passed to the base as the number of outputs, and array positions
        /// here match GPIO numbers minus one.
        /// </summary>
        public RouterCardGpioOutput(PRIRORA.IODevice.DeviceIO navigateFunction, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            m_NavigateFunction = navigateFunction;
            m_Parameters = parameters;

            navigateFunction.AttachParameters(parameters
                .Cast<DeviceParameter>()
                .ToArray());
        }

        public PRIRORA.IODevice.DeviceIO NavigateFunction { get { return m_NavigateFunction; } }
        public override int Index { get { return NavigateFunction.NetIO.Index; } }

        /// <summary>
        /// Pass gpi control values to hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // If a gpio AND index falls to the gpi parameter, update its value
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO numbers start at 1, so number 3 updates m_Parameters[2]. Number 0, or any
                // number past the array length, is ignored, and null entries have already been
                // dropped by WhereNotNull.
                var index = gpio.Number - 1;
                if (index >= 0 && index < m_Parameters.Length)
                {
                    m_Parameters[index].RequestSet(gpio.Status == Gpio.State.Set);
                }
            }
        }
    }
}
