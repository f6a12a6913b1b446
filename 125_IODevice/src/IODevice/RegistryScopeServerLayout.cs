/*
 * Describes a device source with an id, status, supported classifications and two
 * AddinSerializerServerLayout members. It hands out DeviceOptionsServerLayout objects by index,
 * checks them and builds names from them. Two events notify subscribers.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.IODevice;
    using System;
    using System.Collections.Generic;
    using PRIRORA.UtilsLib;

    public interface RegistryScopeServerLayout
    {
        int Id { get; }

        OutlineFactoryServerLayout SortReference { get; }

        NetworkStatus CleanAddin { get; }

        IEnumerable<Classification> SupportedClassifications { get; }

        AddinSerializerServerLayout AttachNode { get; }

        AddinSerializerServerLayout InsertSymbol { get; }

        /// <summary>
        /// Takes the same DeviceOptionsServerLayout type that CheckMenuItem returns and
        /// NavigateDialog accepts.
        /// </summary>
        string BuildDeviceName(DeviceOptionsServerLayout deviceDriver);

        /// <summary>
        /// A plain EventHandler carries no data; idHandle instead carries
        /// DeviceClassificationsEventArgs.
        /// </summary>
        event EventHandler nextLock;

        event EventHandler<DeviceClassificationsEventArgs> idHandle;

        DeviceOptionsServerLayout CheckMenuItem(int index);

        bool NavigateDialog(DeviceOptionsServerLayout driver);
    }
}
