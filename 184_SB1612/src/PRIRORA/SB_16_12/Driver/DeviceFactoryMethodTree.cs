namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;

    /// <summary>
    /// This is the simple parameter mapping of the SB_16_12 driver's channel switch
    /// inputs, which only have a single switch parameter.
    /// </summary>
    internal sealed class DeviceFactoryMethodTree : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        /// <summary>
        /// The trailing comma is legal in a collection initialiser; the pad switch is the only
        /// parameter of a channel switch input.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactoryMap = new Dictionary<ChannelSwitchInputParameterId, Type>
                                                     {
                                                         { ChannelSwitchInputParameterId.Pad, typeof(SwitchParameterFactory)},
            };
        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories
        {
            get { return ParameterFactoryMap; }
        }
    }
}
