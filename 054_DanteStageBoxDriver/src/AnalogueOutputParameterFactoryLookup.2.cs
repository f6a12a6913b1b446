/*
 * Maps the six analogue output parameter ids to their factory types and exposes that map through
 * the ParameterFactoryLookup override. The class is exported to MEF under the non-generic contract
 * and shared within its container.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Mute and MuteResponse both map to SwitchParameterFactory; a duplicated key would make
        /// this static initializer throw.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, System.Type> parameterFactories
            = new Dictionary<AnalogueOutputParameterId, System.Type>
            {
                {AnalogueOutputParameterId.Name, typeof(StringParameterFactory)},
                {AnalogueOutputParameterId.CustomLabel, typeof(StringParameterFactory)},
                {AnalogueOutputParameterId.Meter, typeof(MeterSlotParameterFactory)},
                {
                    AnalogueOutputParameterId.OverloadFlag,
                    typeof(SignalOverloadFlagParameterFactory)
                },
                {AnalogueOutputParameterId.Mute, typeof(SwitchParameterFactory)},
                {AnalogueOutputParameterId.MuteResponse, typeof(SwitchParameterFactory)}
            };

        /// <summary>
        /// Hands back the same static dictionary on every call.
        /// </summary>
        protected override Dictionary<AnalogueOutputParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
