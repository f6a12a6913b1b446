/*
 * Describes a card layout of stereo I/Os: four I/Os per card, each with two components named from
 * consecutive channel numbers. IoBuilder.BuildDeviceIO turns the prefixed layout names into
 * numbered Io objects and wraps each one in a pane. AttachConfig later renames the I/Os of an
 * existing device, with or without the prefix. Both paths take their names from the same static
 * StereoPairLayout, so FirstChannel decides both the I/O labels and the component channels.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System;
using System.Linq;
namespace PRIRORA.LocalIO
{
    internal sealed class ProcessLoaderRegistryTree : TemplateSerializerRegistryTree
    {
        public const Signals categoryEnabled = Signals.Generic;
        public const Int32 lineList = 4;
        public const Int32 namesLength = 2;
        public const Int32 userDataInitialized = 1;

        private static readonly BitmapInfoRegistryTree cardLayout = new StereoPairLayout() { ComponentsPerIO = namesLength, IOPerCard = lineList };
        private static readonly ActivatorLayoutRegistryTree componentNames = new ClientRegistryTree();

        private sealed class StereoPairLayout : BitmapInfoRegistryTree
        {
            protected override String UnregisterEditor(Int32 index)
            {
                Int32 firstChannel = FirstChannel(index);
                // The I/O is named after its channel pair: index 1 gives first channel 3 and the
                // label "3/4".
                return String.Format("{0}/{1}", firstChannel, firstChannel + userDataInitialized);
            }
        }

        public ProcessLoaderRegistryTree(SubHost host) : base(host, IoBuilder.Instance) { }

        public void AttachConfig(Boolean usePrefix)
        {
            cardLayout.InsertPane(this, usePrefix);
        }

        private static Int32 FirstChannel(Int32 index)
        {
            var position = index % lineList;
            // This equals 2 * (index % 4) + 1, so positions 0 to 3 give channels 1, 3, 5 and 7 and
            // every card restarts at channel 1.
            return (position * namesLength) + namesLength - userDataInitialized;
        }

        private sealed class IoBuilder : MenuCollectionRegistryTree
        {
            public static readonly IoBuilder Instance = new IoBuilder();
            private IoBuilder() { }

            public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                var factory = new IoFactory { profile = ioFamilyProfile };
                // Names are always prefixed here. The indexed Select passes each name's position
                // in the whole list, across all cards, to Create.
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
                // I/O numbers start at 1: position 4, the first I/O of the second card, becomes
                // I/O 5.
                var ioNumber = (UInt16)(index + userDataInitialized);
                return new Io(profile.Slot, ioNumber, profile.IoStyle, name, categoryEnabled, userDataInitialized);
            }

            private sealed class ComponentFactory
            {
                public Int32 firstChannel;
                public Io io;
                public ToolboxLoaderRegistryTree<UInt16, String> CreateNumberAndName(Int32 offset)
                {
                    // Offsets 0 and 1 give component numbers 1 and 2 and look up names for
                    // firstChannel and firstChannel + 1.
                    return new ToolboxLoaderRegistryTree<UInt16, String>((UInt16)(offset + userDataInitialized), componentNames.TestStream(this.firstChannel + offset));
                }
                public Component CreateComponent(ToolboxLoaderRegistryTree<UInt16, String> numberAndName)
                {
                    return new Component(io, numberAndName.componentNumber, numberAndName.name, categoryEnabled, userDataInitialized);
                }
            }

            private static Component[] CreateComponents(Io io)
            {
                // Removes the +1 added in CreateIo to get the zero-based index that FirstChannel
                // expects. For I/O 6 that is index 5, card position 1 and first channel 3.
                var ioIndex = io.Index - userDataInitialized;
                var firstChannel = FirstChannel(ioIndex);
                var factory = new ComponentFactory { firstChannel = firstChannel, io = io };
                return Enumerable.Range(0, namesLength).Select(factory.CreateNumberAndName).Select(factory.CreateComponent).ToArray();
            }

            private static PaneContextRegistryTree CreatePane(Io io)
            {
                return new PaneContextRegistryTree(io, CreateComponents(io));
            }
        }
    }
}
