/*
 * Maps each analogue output parameter id to the factory type that builds it, for the
 * ParameterFactoryLookup base. One static dictionary serves every instance.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;

    internal sealed class NodeInvokerConditionSet :
        ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        public NodeInvokerConditionSet()
        {
        }

        /// <summary>
        /// The first six entries, Name through Mute, match the first six of the analogue input
        /// tables and use the same factories. AnalogOutputMute is added and, like Mute, uses
        /// SwitchParameterFactory. The output table has no gain, ownership or latch entries. A
        /// duplicate key throws during type initialization, because the initializer calls Add.
        /// </summary>
        private static readonly
            Dictionary<AnalogueOutputParameterId, System.Type>
            parameterFactories =
                new Dictionary<AnalogueOutputParameterId, System.Type>
                {
                    {
                        AnalogueOutputParameterId.Name,
                        typeof(StringParameterFactory)
                    },
                    {
                        AnalogueOutputParameterId.RxChannelName,
                        typeof(StringParameterFactory)
                    },
                    {
                        AnalogueOutputParameterId.ResetName,
                        typeof(ResetLabelMacroDeviceParameter.Factory)
                    },
                    {
                        AnalogueOutputParameterId.Meter,
                        typeof(MeterSlotParameterFactory)
                    },
                    {
                        AnalogueOutputParameterId.Overload,
                        typeof(SignalOverloadFlagParameterFactory)
                    },
                    {
                        AnalogueOutputParameterId.Mute,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueOutputParameterId.AnalogOutputMute,
                        typeof(SwitchParameterFactory)
                    }
                };

        protected override
            Dictionary<AnalogueOutputParameterId, System.Type>
            ParameterFactories
        {
            // Returns the same dictionary every time, so changing it changes the lookup for all
            // instances.
            get { return parameterFactories; }
        }
    }
}
