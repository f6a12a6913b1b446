/*
 * Declares a contract for an object with an integer Id that looks up, names and disposes
 * ContextLayoutRegistryTree instances, exposes status and classification data, and raises two
 * events.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Juncture;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public interface ActionCollectionRegistryTree
    {
        ActivatorContextRegistryTree CheckMenuItem { get; }

        string BuildDeviceName(ContextLayoutRegistryTree deviceDriver);

        ActivatorContextRegistryTree HideMethod { get; }

        int Id { get; }

        event EventHandler userDataInitialized;

        /// <summary>
        /// Unlike userDataInitialized, which passes plain EventArgs, this event carries
        /// DeviceClassificationsEventArgs.
        /// </summary>
        event EventHandler<DeviceClassificationsEventArgs> namesLength;

        ContextLayoutRegistryTree ExtractBuilder(int id);

        bool DisposeDirectory(ContextLayoutRegistryTree deviceDriver);

        RegistrySerializerStubLoader RebuildImage { get; }

        NetworkStatus ResolveDockingPane { get; }

        IEnumerable<Classification> SupportedClassifications { get; }
    }
}
