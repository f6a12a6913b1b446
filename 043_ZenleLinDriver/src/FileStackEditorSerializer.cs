/*
 * Maps device-level parameter ids to factory types: OwnershipEnable as a switch, three bulk
 * ownership actions, and device reset. OwnershipEnable is the id that ActionLayoutEditorSerializer
 * looks up to decide whether GPI outputs are connected, so renaming or removing it changes that
 * behaviour.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.ZenleLin;
using System;
using System.Collections.Generic;

namespace ZenleLin.Driver
{
    internal class FileStackEditorSerializer : ParameterFactoryLookup<DeviceParameterId>
    {
        public FileStackEditorSerializer() { }

        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>()
        {
            { DeviceParameterId.OwnershipEnable, typeof(SwitchParameterFactory) },
            { DeviceParameterId.TakeAll, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAll, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ResetDevice, typeof(ResetDeviceMacroDeviceParameter.Factory) },
        };

        /// <summary>
        /// The class is not sealed, unlike the other lookups, so a subclass could override this
        /// property to return a different table.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return FileStackEditorSerializer.factories; }
        }
    }
}
