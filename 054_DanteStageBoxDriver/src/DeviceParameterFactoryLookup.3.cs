/*
 * Maps device-level parameter ids to factory types for ParameterFactoryLookup, exported to MEF
 * under the non-generic contract and shared per container. The three using aliases give distinct
 * names to three ownership types, each of which is called Factory in its own namespace. Without
 * the aliases, those types could not be named without full qualification. The aliases end in
 * DeviceParameter but refer to the factory types. The class and its override are not sealed.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter;
using OwnAllUnownedDomainsDeviceParameter =
    PRIRORA.TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory;
using OwnOrTakeAllDomainsDeviceParameter =
    PRIRORA.TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.Factory;
using ReleaseAllOwnedDomainsDeviceParameter =
    PRIRORA.TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.Factory;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Primary and redundant port-B domain ids reuse the same three ownership-domain factories:
        /// OwnAllUnownedDomains and RedundantPortBOwnAllUnownedDomains both map to one alias type,
        /// and likewise for the take and release pairs. ActiveHostPortAState,
        /// CompleteHostChannelSet2TxState and RedundantActiveHostPortAState share
        /// MultiSwitchStateParameterFactory, and both clock status ids share
        /// LogicalOrParameterFactory. Owner name and local ownership state are fully qualified
        /// because both imported ownership namespaces declare a type named Factory. Keys must be
        /// unique, since a duplicate makes the initializer's Add throw when the type is first used.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, System.Type> parameterFactories
            = new Dictionary<DeviceParameterId, System.Type>
            {
                {
                    DeviceParameterId.UserSetSampleRateInt,
                    typeof(IntParameterFactory)
                },
                {
                    DeviceParameterId.MaterialIdentity,
                    typeof(SwitchParameterFactory)
                },
                {
                    DeviceParameterId.ClockStatusOr,
                    typeof(LogicalOrParameterFactory)
                },
                {
                    DeviceParameterId.ActiveHostPortAState,
                    typeof(MultiSwitchStateParameterFactory)
                },
                {
                    DeviceParameterId.CompleteHostChannelSet2TxState,
                    typeof(MultiSwitchStateParameterFactory)
                },
                {
                    DeviceParameterId.RedundantClockStatusOr,
                    typeof(LogicalOrParameterFactory)
                },
                {
                    DeviceParameterId.OwnerName,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                },
                {
                    DeviceParameterId.LocalOwnershipState,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                },
                {
                    DeviceParameterId.OwnAllUnownedDomains,
                    typeof(OwnAllUnownedDomainsDeviceParameter)
                },
                {
                    DeviceParameterId.OwnOrTakeAllDomains,
                    typeof(OwnOrTakeAllDomainsDeviceParameter)
                },
                {
                    DeviceParameterId.ReleaseAllOwnedDomains,
                    typeof(ReleaseAllOwnedDomainsDeviceParameter)
                },
                {
                    DeviceParameterId.RedundantActiveHostPortAState,
                    typeof(MultiSwitchStateParameterFactory)
                },
                {
                    DeviceParameterId.RedundantPortBOwnAllUnownedDomains,
                    typeof(OwnAllUnownedDomainsDeviceParameter)
                },
                {
                    DeviceParameterId.RedundantPortBOwnOrTakeAllDomains,
                    typeof(OwnOrTakeAllDomainsDeviceParameter)
                },
                {
                    DeviceParameterId.RedundantPortBReleaseAllOwnedDomains,
                    typeof(ReleaseAllOwnedDomainsDeviceParameter)
                },
                {
                    DeviceParameterId.DisableCompensatedTrimGain,
                    typeof(SwitchParameterFactory)
                }
            };

        /// <summary>
        /// Returns the static table itself, so all instances and callers share one dictionary.
        /// </summary>
        protected override Dictionary<DeviceParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
