/*
 * Supplies factory types for CompensatedDeviceParameterId ids to the ParameterFactoryLookup base
 * through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal class SelectionStreamMethodTree : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Each id here pairs with the same factory type as the same-named DeviceParameterId entry
        /// in DeviceSettingsMethodTree. This table has no multi-switch, domain ownership macro or
        /// ResetDeviceId entries. A pairing changed in that table is not picked up here. The
        /// dictionary is built once, and a duplicate key throws at type initialization.
        /// </summary>
        static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories = new Dictionary<CompensatedDeviceParameterId, Type>
        {
            { CompensatedDeviceParameterId.SampleRate, typeof(IntParameterFactory) },
            { CompensatedDeviceParameterId.SampleRateValidId, typeof(SwitchParameterFactory) },
            { CompensatedDeviceParameterId._24BitModeParameterFactory, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId._96KModeParameterFactory, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.OwnerNameDeviceParameterFactory, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.LocalOwnershipStateDeviceParameterFactory, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.AllowPrivateControl, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
