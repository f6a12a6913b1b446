/*
 * Describes a card layout of mono I/Os: sixteen I/Os per card, each with a single component
 * numbered 1 and named "1". IoBuilder.BuildDeviceIO numbers the always-prefixed layout names from
 * 1 and wraps each Io in a one-component pane. AttachConfig renames the I/Os of an existing device
 * from the same static MonoLayout, with or without the card prefix.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System;
using System.Linq;

namespace PRIRORA.LocalIO
{
    internal sealed class TreeNodeSetRegistryTree : TemplateSerializerRegistryTree
    {
        public const Signals categoryEnabled = Signals.Generic;
        public const Int32 lineList = 16;
        public const Int32 namesLength = 1;
        public const Int32 userDataInitialized = 1;

        private sealed class IoBuilder : MenuCollectionRegistryTree
        {
            public static readonly IoBuilder Instance = new IoBuilder();
            private IoBuilder() { }
            public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                var factory = new IoFactory { profile = ioFamilyProfile };
                // Create receives each name's position across all cards. The second card's first
                // I/O therefore becomes I/O 17 while its base name starts again at "1".
                return cardLayout.LoadControl(true).Select(factory.Create).Select(CreatePane).ToArray();
            }
            private sealed class IoFactory
            {
                public IoFamilyProfile profile;
                public Io Create(String name, Int32 index)
                {
                    return CreateIo(this.profile, index, name);
                }
            }
            private static Io CreateIo(IoFamilyProfile profile, Int32 index, String name)
            {
                var ioNumber = (UInt16)(index + userDataInitialized);
                return new Io(profile.Slot, ioNumber, profile.IoStyle, name, categoryEnabled, userDataInitialized);
            }
            private static Component CreateComponent(Io io)
            {
                // Every I/O gets the same component number and name, so a component is told apart
                // only by its I/O.
                return new Component(io, userDataInitialized, "1", categoryEnabled, userDataInitialized);
            }
            private static PaneContextRegistryTree CreatePane(Io io)
            {
                return new PaneContextRegistryTree(io, new[] { CreateComponent(io) });
            }
        }

        private static readonly BitmapInfoRegistryTree cardLayout = new MonoLayout() { ComponentsPerIO = namesLength, IOPerCard = lineList };

        private sealed class MonoLayout : BitmapInfoRegistryTree
        {
            protected override String UnregisterEditor(Int32 index)
            {
                // Positions restart on every card: index 0 gives "1" and index 17 gives "2". The
                // invariant culture keeps the digits the same under any current locale.
                var position = index % IOPerCard;
                return (position + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public TreeNodeSetRegistryTree(SubHost host) : base(host, IoBuilder.Instance) { }

        public void AttachConfig(bool usePrefix)
        {
            cardLayout.InsertPane(this, usePrefix);
        }
    }
}
