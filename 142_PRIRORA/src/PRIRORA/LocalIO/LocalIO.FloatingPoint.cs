/*
 * Builds the audio IO list for a device with sixteen mono IOs per card. A shared generator
 * produces one name per IO for every card prefix, each name becomes an Io numbered from one, and
 * each Io gets a single component numbered and labelled 1. ApplyNames reuses the generator to
 * rename an existing collection.
 */
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    internal sealed class MonoDeviceIOCollection : DeviceIOCollection
    {
        private static readonly IONameGenerator nameGenerator = new NumberNameGenerator
        {
            ComponentsPerIO = 1,
            IOPerCard = IOsPerCard
        };


        public const Signals SignalType = Signals.Audio;
        public const int IOsPerCard = 16;
        public const int ComponentsPerIo = 1;
        public const int ComponentWidth = 1;

        public MonoDeviceIOCollection(SubHost host)
            : base(host, IoBuilder.Instance)
        {
        }

        public void ApplyNames(bool withPrefix)
        {
            nameGenerator.ApplyNames(this, withPrefix);
        }

        private sealed class IoBuilder : DeviceIOBuilder
        {
            private IoBuilder()
            {
            }
            public static readonly MonoDeviceIOCollection.IoBuilder Instance = new MonoDeviceIOCollection.IoBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // The IO number comes from the position across all cards, not within a card, so a
                // second card's first IO is number 17 while its name restarts at 1.
                return nameGenerator.GetNames(true)
                    .Select(
                        (
                            string name,
                            int index
                        ) => CreateIo(ioFamilyProfile, index,
                            name))
                    .Select(
                        (Io io) =>
                            new DeviceIO(
                                io,
                                new[]
                                {
                                CreateComponent(io)
                                })
                  )
                    .ToArray();
            }

            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                var ioNumber = unchecked((ushort)(index + 1));
                return new Io(profile.Slot, ioNumber, profile.IoStyle, name, Signals.Audio, 1);
            }

            private static Component CreateComponent(Io io)
            {
                // Every mono IO has exactly one component, so its number and label are both fixed.
                return new Component(io, 1, "1", Signals.Audio, 1);
            }
        }

        private sealed class NumberNameGenerator : IONameGenerator
        {
            public NumberNameGenerator()
            {
            }
            protected override string GetName(int ioIndex)
            {
                // Numbers within a card: index 17 gives 17 % 16 + 1 = 2, formatted with the
                // invariant culture so the digits do not depend on the current locale.
                return unchecked
                    (ioIndex % IOPerCard + 1).ToString(CultureInfo.InvariantCulture);
            }
        }

    }
}
