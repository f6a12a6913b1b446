/*
 * Maps device-level parameter ids for the compensated device to factory types and exposes the map
 * through the ParameterFactoryLookup override. The class is exported to MEF under the non-generic
 * contract and shared per container. Unlike the channel lookups, it is not sealed, and its
 * ParameterFactories override is not sealed either, so a subclass could supply a different table.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// ClockStatusOr and RedundantClockStatusOr both use LogicalOrParameterFactory.
        /// UserSetSampleRateInt is the only integer parameter. The ownership factories are fully
        /// qualified because both imported ownership namespaces contain a type named Factory. A
        /// repeated key would throw during static initialization.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, System.Type> parameterFactories
            = new Dictionary<CompensatedDeviceParameterId, System.Type>
            {
                {
                    CompensatedDeviceParameterId.UserSetSampleRateInt,
                    typeof(IntParameterFactory)
                },
                {
                    CompensatedDeviceParameterId.AddressSwitch,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedDeviceParameterId.ClockStatusOr,
                    typeof(LogicalOrParameterFactory)
                },
                {
                    CompensatedDeviceParameterId.RedundantClockStatusOr,
                    typeof(LogicalOrParameterFactory)
                },
                {
                    CompensatedDeviceParameterId.OwnerName,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                },
                {
                    CompensatedDeviceParameterId.LocalOwnershipState,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                },
                {
                    CompensatedDeviceParameterId.DisableCompensatedTrimGain,
                    typeof(SwitchParameterFactory)
                }
            };

        /// <summary>
        /// Every instance returns this one static dictionary.
        /// </summary>
        protected override Dictionary<CompensatedDeviceParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
