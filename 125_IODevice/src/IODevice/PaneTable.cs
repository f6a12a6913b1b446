/*
 * Declares a host contract exposing an id, layout, status and classification data, two
 * DeviceLoader properties, two events, and TeltanexToken lookup by index, naming and a bool check.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;

    public interface PaneTable
    {
        int Id { get; }

        ResourceLayoutPaneSite FindDockingPane { get; }

        NetworkStatus CleanTextFile { get; }

        IEnumerable<Classification> SupportedClassifications { get; }

        DeviceLoader UnregisterProcess { get; }

        DeviceLoader Exit { get; }

        string BuildDeviceName(TeltanexToken deviceDriver);

        event EventHandler dataMap;
        /// <summary>
        /// Carries DeviceClassificationsEventArgs, unlike dataMap, which uses plain EventArgs.
        /// </summary>
        event EventHandler<DeviceClassificationsEventArgs> idMap;

        TeltanexToken ToggleConnection(int index);

        /// <summary>
        /// Takes a TeltanexToken and reports a bool, like BuildDeviceName taking the same token
        /// type.
        /// </summary>
        bool UncheckAddin(TeltanexToken deviceDriver);
    }
}
