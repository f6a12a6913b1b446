/*
 * Supplies the factory type for each whole-device parameter id from one static map that the
 * ParameterFactories override returns to every instance. It has twelve entries. Compared with the
 * gain-compensated device map, it adds the two power-state entries, the three domain ownership
 * actions and the reset device macro.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;
    using TempestDante.IODevice.Ownership.Control;

    /// <summary>
    /// Maps each parameter of the device as a whole to the factory that builds it.
    /// </summary>
    internal class AssemblyEventArgsMethodTree : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Both status ids share the logical-or factory, and both power states share the
        /// multi-switch-state factory. Ownership and macro entries use the nested Factory types of
        /// their parameter classes. Each entry goes through Add, so a duplicate id throws during
        /// type initialization.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> ParameterFactoryMap = new Dictionary<DeviceParameterId, Type>
                                                     {
                                                         { DeviceParameterId.SampleRateDispatch, typeof(IntParameterFactory)}, 
                                                         { DeviceParameterId.RedundancyStatus, typeof(LogicalOrParameterFactory)}, 
                                                         { DeviceParameterId.GainCompensationPowerState, typeof(MultiSwitchStateParameterFactory)}, 
                                                         { DeviceParameterId.WordClockCableStatus, typeof(LogicalOrParameterFactory)}, 
                                                         { DeviceParameterId.InputReferencePowerState, typeof(MultiSwitchStateParameterFactory)}, 
                                                         { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)}, 
                                                         { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}, 
                                                         { DeviceParameterId.AttemptOwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)}, 
                                                         { DeviceParameterId.AttemptOwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)}, 
                                                         { DeviceParameterId.AttemptReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)}, 
                                                         { DeviceParameterId.FrontPanelLock, typeof(SwitchParameterFactory)}, 
                                                         { DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory)}
            };
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            // Hands out the shared dictionary itself, so callers must not change it, because a
            // change would reach every instance.
            get { return ParameterFactoryMap; }
        }
    }
}
