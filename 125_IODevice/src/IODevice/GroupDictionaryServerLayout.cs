/*
 * Holds an integer index and a Redundancy value, with an event carrying PluginFactoryServerLayout
 * data and a method that accepts a new RedundancyStatus.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.Redundancy;
    using System;

    public interface GroupDictionaryServerLayout
    {
        int GlobalIndex { get; }

        Redundancy Redundancy { get; }

        event EventHandler<PluginFactoryServerLayout> RedundancyChanged;

        void UpdateRedundancyStatus(RedundancyStatus newRedundancyStatus);
    }
}
