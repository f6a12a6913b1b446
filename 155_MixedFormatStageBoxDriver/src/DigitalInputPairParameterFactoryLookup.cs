/*
 * Maps the single digital input pair parameter, id 0, to a switch factory. Any other id has no
 * entry in this table.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputPairParameterFactoryLookup : ParameterFactoryLookup<DigitalInputPairParameterId>
    {
        /// <summary>
        /// One static map is shared by every instance of this lookup.
        /// </summary>
        private static readonly Dictionary<DigitalInputPairParameterId, Type> factories = new Dictionary<DigitalInputPairParameterId, Type>() {
            {
                (DigitalInputPairParameterId)0,
                typeof(SwitchParameterFactory)
            }
        };

        protected override Dictionary<DigitalInputPairParameterId, Type> ParameterFactories
        {
            get
            {
                return DigitalInputPairParameterFactoryLookup.factories;
            }
        }
    }
}
