/*
 * Lookup from compensated device-level parameter ids to factory types for the
 * ParameterFactoryLookup base.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
    internal class SolutionSerializerGroupAttribute : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Fail and MeterOutputsPhysicalOr are both built by LogicalOrParameterFactory.
        /// OverTempEventCount here uses IntParameterFactory rather than the event count factory
        /// used for diagnostic events. A repeated key would throw at type initialization.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories = new Dictionary
            <CompensatedDeviceParameterId, Type>() { {CompensatedDeviceParameterId.OverTempEventCount, typeof(
            IntParameterFactory) }, {CompensatedDeviceParameterId.Fail, typeof(LogicalOrParameterFactory) }, {
            CompensatedDeviceParameterId.MeterOutputsPhysicalOr, typeof(LogicalOrParameterFactory) }, {
            CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) }, {
            CompensatedDeviceParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }, {
            CompensatedDeviceParameterId.HighGainModeAll, typeof(SwitchParameterFactory) } };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
