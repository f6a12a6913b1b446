/*
 * Maps each device-level compensated parameter id to the factory type that builds it, and gives
 * the table to the ParameterFactoryLookup base through the ParameterFactories override. The table
 * is static, so every instance shares the same seven entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal class ActivatorCollectionGroupAttribute : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Values are Type objects, not factory instances, and several ids share one type. A
        /// duplicate key here makes Dictionary.Add throw during static initialization, so the class
        /// cannot load.
        /// </summary>
        static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories = new Dictionary<CompensatedDeviceParameterId, Type>
        {
            { CompensatedDeviceParameterId.MeterIntervalMs, typeof(IntParameterFactory) },
            { CompensatedDeviceParameterId.NonAudioChannelsMetered, typeof(SwitchParameterFactory) },
            { CompensatedDeviceParameterId.AnyPhantomPower, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.AnySignalClipping, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.GpoOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.LocalGpoOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.DiagnosticsUpdated, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            get { return ActivatorCollectionGroupAttribute.parameterFactories; }
        }
    }
}
