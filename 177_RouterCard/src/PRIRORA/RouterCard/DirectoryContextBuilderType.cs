/*
 * Turns a device I/O's boolean parameters into GPIO input states: the parameters are attached and
 * subscribed at construction, and any value update rebuilds the whole collection and applies it.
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
    sealed class DirectoryContextBuilderType : InputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] parameters;

        public DirectoryContextBuilderType(DeviceIO deviceIO,
            DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            this.deviceIO = deviceIO;
            this.parameters = parameters;

            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());

            foreach (var parameter in this.parameters)
            {
                parameter.ValueUpdated += OnValueUpdated;
            }
        }

        public DeviceIO SortAssistant => deviceIO;
        public override int Index => ((SolraLor.Domains.Domain) SortAssistant.NetIO).Index;

        /// <summary>
        /// Every update resends all states, not just the state of the parameter that changed.
        /// </summary>
        private void OnValueUpdated(object sender, SolraLor.ParameterValueEventArgs<bool> e)
        {
            ApplyStates(BuildGpioCollection());
        }

        /// <summary>
        /// Parameter i becomes GPIO number i + 1, with true mapped to Exists and false to NotSet;
        /// three parameters false, true, false give GPIO 1 NotSet, GPIO 2 Exists and GPIO 3 NotSet.
        /// </summary>
        private GpioCollection BuildGpioCollection()
        {
            var states = parameters
                 .Select(parameter => 
                    parameter.FormattedValue
                        ? Gpio.State.Exists
                        : Gpio.State.NotSet)
                 .Select((state, index) => new Gpio(index + 1, state))
                 .ToList();

            return new GpioCollection(states);
        }
    }
}
