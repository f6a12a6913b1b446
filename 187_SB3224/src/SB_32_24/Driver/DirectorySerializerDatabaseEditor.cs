/*
 * Maps each whole-device parameter id to the Type of factory that builds it. The table is one
 * static dictionary shared by every instance and returned from the ParameterFactories override.
 * The class is not sealed, so a subclass can override ParameterFactories with a different table.
 */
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
    internal class DeviceParameterFactoryLookup: ParameterFactoryLookup<DeviceParameterId>
    { 
        /// <summary>
        ///     Constructor
        /// </summary>
        public DeviceParameterFactoryLookup()
        {
        }


        /// <summary>
        /// Returns the shared dictionary itself rather than a copy, so every lookup instance sees
        /// the same thirteen entries.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return outputID; } }
        /// <summary>
        /// Several ids share a factory. The two Any... flags use LogicalOrParameterFactory, and
        /// AttentionClearAll and RecalibrateAll both use MultiSwitchStateParameterFactory. The
        /// three ...Channels ownership ids map to factories named ...Domains, and DeviceReset has
        /// its own macro factory.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> outputID = new Dictionary<DeviceParameterId, Type>()
        {
            {DeviceParameterId.OperatingLevel,  typeof(IntParameterFactory)},
            {DeviceParameterId.AnySignalClipped,  typeof(LogicalOrParameterFactory)},
            {DeviceParameterId.AttentionClearAll,  typeof(MultiSwitchStateParameterFactory)},
            {DeviceParameterId.AnyAttentionEngaged,  typeof(LogicalOrParameterFactory)},
            {DeviceParameterId.RecalibrateAll,  typeof(MultiSwitchStateParameterFactory)},
            {DeviceParameterId.OwnerName,  typeof(OwnerNameDeviceParameter.Factory)},
            {DeviceParameterId.LocalOwnership,  typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {DeviceParameterId.OwnAllUnownedChannels,  typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.OwnOrTakeAllChannels,  typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            {DeviceParameterId.ReleaseAllOwnedChannels,  typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.ChannelSwitchesEnabled,  typeof(ComparisonParameterFactory)},
            {DeviceParameterId.DeviceProtect,  typeof(SwitchParameterFactory)},
            {DeviceParameterId.DeviceReset,  typeof(ResetDeviceMacroDeviceParameter.Factory)}
        };
    }
}
