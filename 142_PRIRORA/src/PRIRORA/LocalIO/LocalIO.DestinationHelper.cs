/*
 * Builds the audio IO list for a device whose cards each carry four two-channel IOs. A shared
 * generator walks every card prefix to produce the names, each name becomes an Io numbered from
 * one, and each Io gets two single-width audio components labelled by channel. The same generator
 * can later rewrite the names on an existing collection, with or without the card prefix.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    internal sealed class RensaviaDeviceIOCollection : DeviceIOCollection
    {
        private static readonly IONameGenerator nameGenerator =
            new RensaviaNameGenerator { ComponentsPerIO = 2, IOPerCard = IOsPerCard };
        private static readonly ILabelsComponents componentLabeller = new RensaviaComponentLabeller();


        public const Signals SignalType = Signals.Audio;
        public const int IOsPerCard = 4;
        public const int ComponentsPerIo = 2;
        public const int ComponentWidth = 1;
        public RensaviaDeviceIOCollection(SubHost host)
            : base(host, IoBuilder.Instance)
        {
        }

        public void ApplyNames(bool withPrefix)
        {
            nameGenerator.ApplyNames(this, withPrefix);
        }

        /// <summary>
        /// Maps an IO index to its first channel within its card: index 5 gives 5 % 4 = 1, then 1 *
        /// 2 + 1 = 3, so that IO covers channels 3 and 4.
        /// </summary>
        private static int FirstChannel(int ioIndex)
        {
            return (ioIndex % IOsPerCard) * ComponentsPerIo + 1;
        }


        private sealed class IoBuilder : DeviceIOBuilder
        {
            private IoBuilder()
            {
            }
            public static readonly RensaviaDeviceIOCollection.IoBuilder Instance = new RensaviaDeviceIOCollection.IoBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // Names are requested with prefixes, and the position in the combined list across
                // all cards becomes the IO number, so the numbering restarts per card only in the
                // names.
                return nameGenerator.GetNames(true)
                    .Select(
                        (
                        string name,
                        int index) => IoBuilder.CreateIo(ioFamilyProfile, index, name))
                    .Select(
                        (Io io) =>
                            new DeviceIO(io, CreateComponents(io))
                  )
                    .ToArray();
            }

            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // Numbers are one-based, and unchecked wraps rather than throws past 65535.
                var ioNumber = unchecked((ushort)(index + 1));
                return new Io(profile.Slot, ioNumber, profile.IoStyle, name, Signals.Audio, 1);
            }


            private static Component[] CreateComponents(Io io)
            {
                // Turns the one-based IO number back into the zero-based index that FirstChannel
                // expects.
                int ioIndex = io.Index - 1;
                int firstChannel = RensaviaDeviceIOCollection.FirstChannel(ioIndex);

                return Enumerable.Range(0, ComponentsPerIo)
                    .Select(
                        (int offset) => new
                        {
                            componentNumber = unchecked((ushort)(offset + 1)),
                            name = RensaviaDeviceIOCollection.componentLabeller.GetShortLabel(firstChannel + offset)
                        })
                    .Select(
                        component =>
                            new Component(
                                io,
                                component.componentNumber,
                                component.name,
                                Signals.Audio,
                                1)
                  )
                    .ToArray();
            }
        }

        private sealed class RensaviaNameGenerator : IONameGenerator
        {
            public RensaviaNameGenerator()
            {
            }
            protected override string GetName(int ioIndex)
            {
                int firstChannel = RensaviaDeviceIOCollection.FirstChannel(ioIndex);
                // Names each IO by its channel pair, so index 5 yields "3/4".
                return $"{firstChannel}/{firstChannel + 1}";
            }
        }
    }
}
