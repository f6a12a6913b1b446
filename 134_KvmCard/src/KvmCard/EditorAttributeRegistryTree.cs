/*
 * Builds the card's device IO: one hardware-card Io in the profile's slot, and one Component per
 * channel, numbered from 1. Both supported I/O styles give 12 channels, because
 * SelectionInfoRegistryTree.urlList and cancelInitialized are both 12. Any other style throws.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Signals;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;


namespace KvmCard
{
    class EditorAttributeRegistryTree : MenuCollectionRegistryTree
    {
        /// <summary>
        /// Passed unchanged as the last argument of both the Io and every Component.
        /// </summary>
        public const int queryHeaderAndcancelInitialized = 0x7FFFFFFF;

        public EditorAttributeRegistryTree()
        {
        }

        public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            int channelCount = GetChannelCount(ioFamilyProfile);
            ChannelBuilder channelBuilder = new ChannelBuilder();
            channelBuilder.io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", IoType.HardwareCard, queryHeaderAndcancelInitialized);
            // Enumerable.Range(1, 12) yields 1 to 12, so each channel's number and its decimal
            // name both start at 1, not 0.
            Component[] components = Enumerable.Range(1, channelCount).Select(new Func<int, Component>(channelBuilder.CreateComponent)).ToArray<Component>();
            return new PaneContextRegistryTree[] { new PaneContextRegistryTree(channelBuilder.io, components) };
        }

        static int GetChannelCount(IoFamilyProfile profile)
        {
            switch (profile.IoStyle)
            {
                case IoStyle.TSP1:
                    return SelectionInfoRegistryTree.urlList;
                case IoStyle.TSP2:
                    return SelectionInfoRegistryTree.cancelInitialized;
                default:
                    // Unsupported styles fail here, before any Io or Component is created.
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }

        /// <summary>
        /// Holds the shared Io so that CreateComponent can be passed as a Func&lt;int,
        /// Component&gt; and every component refers to the same Io.
        /// </summary>
        private sealed class ChannelBuilder
        {
            public Io io;

            public ChannelBuilder()
            {
            }

            public Component CreateComponent(int index)
            {
                return new Component(this.io, (ushort)index, index.ToString(CultureInfo.InvariantCulture), IoType.HardwareCard, queryHeaderAndcancelInitialized);
            }
        }
    }
}
