/*
 * Tells the parameter factory lookup which factory type builds each parameter of an analogue input
 * channel, so the base class can create parameters by id.
 */
using System;
using System.Collections.Generic;

using PRIRORA.ANI22;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace ANI22.Driver
{
    sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// The table is static and shared by all instances; an id missing here gets no factory
        /// entry.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> _mapping = new Dictionary<AnalogueInputParameterId, Type>
        {
            {AnalogueInputParameterId.Name, typeof (StringParameterFactory)},
            {AnalogueInputParameterId.Label, typeof (StringParameterFactory)},
            {AnalogueInputParameterId.MicGain, typeof (GainSerialParameterFactory)},
            {AnalogueInputParameterId.PhantomPower, typeof (BoolSerialParameterFactory)},
        };
        /// <summary>
        /// The base lookup reads this property to pick the factory for a given id.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => _mapping;
    }
}
