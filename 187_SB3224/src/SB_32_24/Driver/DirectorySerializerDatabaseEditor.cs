using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

using PRIRORA.SB_32_24;




namespace SB_32_24.Driver
{
    /// <summary>
    ///     The Device card slot parameter key lookup. This returns the Type of
    ///     the parameter Factory using a card version number and parameter function id.
    /// </summary>
    internal class DirectorySerializerDatabaseEditor: ParameterFactoryLookup<DeviceParameterId>
    { 
        /// <summary>
        ///     Constructor
        /// </summary>
        public DirectorySerializerDatabaseEditor()
        {
        }


        protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return outputID; } }
        /// <summary>
        /// Device-wide parameters. Overload and output mute use the logical-or factory. Switch and
        /// Switches both use the multi-switch state factory. The three domain-ownership actions
        /// each have their own factory. Keys must be unique or type initialization throws.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> outputID = new Dictionary<DeviceParameterId, Type>()
        {
            {DeviceParameterId.SampleRate,  typeof(IntParameterFactory)},
            {DeviceParameterId.SystemSignalOverload,  typeof(LogicalOrParameterFactory)},
            {DeviceParameterId.Switch,  typeof(MultiSwitchStateParameterFactory)},
            {DeviceParameterId.OutputMute,  typeof(LogicalOrParameterFactory)},
            {DeviceParameterId.Switches,  typeof(MultiSwitchStateParameterFactory)},
            {DeviceParameterId.Owner,  typeof(OwnerNameDeviceParameter.Factory)},
            {DeviceParameterId.Ownership,  typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {DeviceParameterId.OwnOrTakeAllUnowned,  typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.OwnAll,  typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            {DeviceParameterId.ReleaseAllOwned,  typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.RestartAlert,  typeof(ComparisonParameterFactory)},
            {DeviceParameterId.SwitchAll,  typeof(SwitchParameterFactory)},
            {DeviceParameterId.DeviceReset,  typeof(ResetDeviceMacroDeviceParameter.Factory)}
        };
    }
}
