/*
 * Maps the two parameters of an analogue output channel, its name and its label, to the string
 * parameter factory.
 */
using System;
using System.Collections.Generic;

using PRIRORA.ANI22;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.UtilsLib;

namespace ANI22.Driver
{
    sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Outputs have no gain or phantom power entries, unlike the input mapping.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> _mapping = new Dictionary<AnalogueOutputParameterId, Type>
        {
            {AnalogueOutputParameterId.Name, typeof (StringParameterFactory)},
            {AnalogueOutputParameterId.Label, typeof (StringParameterFactory)},
        };
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => _mapping;
    }
}
