/*
 * Supplies the factory table for digital input pair parameters. The ParameterFactories override
 * hands the inherited ParameterFactoryLookup one static dictionary.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ActionEventArgsDatabaseEditor : ParameterFactoryLookup<DigitalInputPairParameterId>
    {
        protected override Dictionary<DigitalInputPairParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// Stereo is the only mapped id, built with the switch factory. The dictionary is static,
        /// so every instance shares it.
        /// </summary>
        private static readonly Dictionary<DigitalInputPairParameterId, Type> factories = new Dictionary<DigitalInputPairParameterId, Type>
        {
            { DigitalInputPairParameterId.Stereo, typeof(SwitchParameterFactory) }
        };
    }
}
