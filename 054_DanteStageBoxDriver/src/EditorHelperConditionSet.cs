/*
 * Maps each compensated device-level parameter id to the factory type that builds it, through one
 * static dictionary returned by the ParameterFactories override. The class is not sealed, so a
 * derived class could override ParameterFactories again and replace the whole table.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    internal class EditorHelperConditionSet :
        ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// InsertA and InsertB share LogicalOrParameterFactory, and MuteEnable and RxChannelSrcId
        /// both use SwitchParameterFactory. The two GPIDev entries use the ownership factories for
        /// owner name and for local ownership state. Counter is built by IntParameterFactory. A
        /// repeated key would throw during type initialization, because the initializer calls Add.
        /// </summary>
        private static readonly
            Dictionary<CompensatedDeviceParameterId, System.Type>
            parameterFactories =
                new Dictionary<CompensatedDeviceParameterId, System.Type>
                {
                    {
                        CompensatedDeviceParameterId.Counter,
                        typeof(IntParameterFactory)
                    },
                    {
                        CompensatedDeviceParameterId.MuteEnable,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedDeviceParameterId.InsertA,
                        typeof(LogicalOrParameterFactory)
                    },
                    {
                        CompensatedDeviceParameterId.InsertB,
                        typeof(LogicalOrParameterFactory)
                    },
                    {
                        CompensatedDeviceParameterId.GPIDevOwner,
                        typeof(OwnerNameDeviceParameter.Factory)
                    },
                    {
                        CompensatedDeviceParameterId.GPIDevStatus,
                        typeof(LocalOwnershipStateDeviceParameter.Factory)
                    },
                    {
                        CompensatedDeviceParameterId.RxChannelSrcId,
                        typeof(SwitchParameterFactory)
                    }
                };

        public EditorHelperConditionSet()
        {
        }

        protected override
            Dictionary<CompensatedDeviceParameterId, System.Type>
            ParameterFactories
        {
            // Returns the same dictionary instance on each call, so edits made through it reach
            // all instances.
            get { return parameterFactories; }
        }
    }
}
