using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;


namespace AudioServer
{
    /// <summary>
    /// Provides a settings function for the device list sorting type
    /// </summary>
    sealed class TemplateResolver : ConfigTable<DeviceListSortingType>
    {
        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="legends">Auxiliary strings derived from the setting</param>
        /// <param name="initialValue">Initial value for the settings function</param>
        /// <param name="validValues">Explicit enumeration value list to use for this instance</param>
        public TemplateResolver(string name,
                               string[] legends,
                               EnumValueEventArgs<DeviceListSortingType> initialValue,
                               IEnumerable<DeviceListSortingType> validValues = null)
            : base(name, legends, initialValue, null, GenericFunctionStorageClass.Console, validValues)
        {
        }
    }
}
