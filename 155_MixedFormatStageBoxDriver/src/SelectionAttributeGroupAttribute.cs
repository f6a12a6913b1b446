/*
 * Gives digital input pair channels a single parameter, Activate, which is created by the switch
 * factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class SelectionAttributeGroupAttribute : ParameterFactoryLookup<DigitalInputPairParameterId>
    {
        /// <summary>
        /// With only Activate listed, no other pair parameter id resolves to a factory here.
        /// </summary>
        private static readonly Dictionary<DigitalInputPairParameterId, Type> Factories = new Dictionary<DigitalInputPairParameterId, Type>
        {
            {DigitalInputPairParameterId.Activate, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<DigitalInputPairParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
