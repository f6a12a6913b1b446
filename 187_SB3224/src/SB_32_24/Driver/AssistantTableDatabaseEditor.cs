/*
 * Maps each CompensatedDevice parameter id to the Type of factory that builds it. The table is one
 * static dictionary that the ParameterFactories override hands to the ParameterFactoryLookup base.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

using PRIRORA.SB_32_24;



using PRIRORA.TempestDante.IODevice;






namespace SB_32_24.Driver
{
    /// <summary>
    ///     The CompensatedDevice card slot parameter key lookup. This returns the Type of
    ///     the parameter Factory using a card version number and parameter function id.
    /// </summary>
    internal class CompensatedDeviceParameterFactoryLookup: ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public CompensatedDeviceParameterFactoryLookup()
        {
        }


        /// <summary>
        /// The getter reads the static field only when called, and the runtime initializes that
        /// field before its first read, so declaring the property above the field is harmless.
        /// </summary>
        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories { get { return outputID; } }
        /// <summary>
        /// This table has six entries, and each uses the same factory as the same-named entry of
        /// the device lookup. Both Any... flags use LogicalOrParameterFactory. A repeated key would
        /// make the initializer throw while the type initializes.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> outputID = new Dictionary<CompensatedDeviceParameterId, Type>()
        {
            {CompensatedDeviceParameterId.OperatingLevel,  typeof(IntParameterFactory)},
            {CompensatedDeviceParameterId.AnySignalClipped,  typeof(LogicalOrParameterFactory)},
            {CompensatedDeviceParameterId.AnyAttentionEngaged,  typeof(LogicalOrParameterFactory)},
            {CompensatedDeviceParameterId.OwnerName,  typeof(OwnerNameDeviceParameter.Factory)},
            {CompensatedDeviceParameterId.LocalOwnership,  typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {CompensatedDeviceParameterId.DeviceProtect,  typeof(SwitchParameterFactory)}
        };
    }
}
