/*
 * Turns a set of boolean device parameters into a GPIO input driver. The constructor attaches the
 * parameters to the given device I/O and subscribes to each parameter's update event. Whenever any
 * one of them changes, every parameter is read again, packed into a numbered GPIO collection and
 * handed to ApplyStates on the base driver, so the full state is sent each time rather than only
 * the changed bit.
 */
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Domains;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;

namespace RouterCard
{
    internal sealed class RouterCardGpioInput : InputDriverBase
    {
        private readonly PRIRORA.IODevice.DeviceIO m_NavigateFunction;
        private readonly DeviceParameter<bool>[] m_Parameters;

        /// <summary>
        /// parameters.Length is passed to the base as the number of GPIO states, so a null array
        /// fails here before any field is set.
        /// </summary>
        public RouterCardGpioInput(PRIRORA.IODevice.DeviceIO navigateFunction, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            m_NavigateFunction = navigateFunction;
            m_Parameters = parameters;

            // The parameters are cast to the base DeviceParameter type to attach them, while the
            // typed array is kept for reading their values.
            navigateFunction.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());

            foreach (var parameter in m_Parameters)
            {
                parameter.ValueUpdated += ParameterValueUpdated;
            }
        }

        public PRIRORA.IODevice.DeviceIO NavigateFunction { get { return m_NavigateFunction; } }
        public override int Index { get { return NavigateFunction.NetIO.Index; } }



        /// <summary>
        /// Sender and args are not used: a change to any single parameter repacks all of them.
        /// </summary>
        private void ParameterValueUpdated(object sender, ParameterValueEventArgs<bool> args)
        {
            // A parameter has been updated, sends state on domain
            ApplyStates(PackIntoGpiCollection());
        }



        private GpioCollection PackIntoGpiCollection()
        {
            // Array position gives the GPIO number, counting from 1, so parameters [true, false]
            // become Gpio 1 Set and Gpio 2 NotSet.
            return new GpioCollection(m_Parameters
                .Select(parameter => parameter.FormattedValue
                    ? Gpio.State.Set
                    : Gpio.State.NotSet)
                .Select((state, index) => new Gpio(
                        number: index + 1, // GPIO numbers begin at 1
                        status: state))
                .ToList());
        }

    }
}
