/*
 * Maps each analogue output parameter id to the factory type that builds its parameter. The table
 * is static and reaches the base ParameterFactoryLookup through the ParameterFactories override.
 * MEF exports the class as a shared ParameterFactoryLookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class AssistantStack :
        ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Ids absent from this table get no factory here. Two ids share StringParameterFactory and
        /// two share SwitchParameterFactory, so the type alone does not tell them apart. A repeated
        /// key would make Add throw while the type initializes.
        /// </summary>
        static readonly Dictionary<AnalogueOutputParameterId, Type> _parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.FirmwareDescription, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.StaticOutputName, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.Meter, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },

            { AnalogueOutputParameterId.LevelHigh, typeof(SwitchParameterFactory) },
            { AnalogueOutputParameterId.SignalPresent, typeof(SwitchParameterFactory) },
        };

        /// <summary>
        /// Returns the one static dictionary, not a copy, so every instance sees the same entries.
        /// </summary>
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories =>
            _parameterFactories;
    }
}
