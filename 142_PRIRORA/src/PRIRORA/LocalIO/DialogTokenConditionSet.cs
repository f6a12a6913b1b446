/*
 * Builds the IO and component layout for two card families and names their IOs card by card. Each
 * DeviceIOBuilder singleton asks its collection's static IONameGenerator for prefixed names and
 * turns each name's position into a 1-based Io. It then attaches Play components: two
 * channel-labelled ones per Rensavia IO and one per Mono IO. ApplyNames later renames existing
 * inputs and outputs from the same name sequence, and InternalMadiIoRange wraps each internal MADI
 * connector in a RouterCardHost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    internal sealed class RensaviaIOCollection : DeviceIOCollection
    {
        public const Signals SignalType = Signals.Play;
        /// <summary>
        /// This must stay equal to the literal 4 in GetFirstChannel and in the name generator
        /// initializer, otherwise channel labels and IO names drift apart across cards.
        /// </summary>
        public const int IOPerCard = 4;
        public const int ComponentsPerIO = 2;
        public const int ChannelsPerComponent = 1;

        public RensaviaIOCollection(SubHost subHost) : base(subHost, RensaviaIOCollection.RensaviaDeviceIOBuilder.Instance)
        {
        }

        /// <summary>
        /// One generator is shared by the builder and ApplyNames, so built names and later renames
        /// come from the same sequence; its counts repeat the constants above.
        /// </summary>
        private static readonly IONameGenerator nameGenerator = new RensaviaIOCollection.RensaviaIONameGenerator
        {
            ComponentsPerIO = 2,
            IOPerCard = 4
        };

        private static readonly ILabelsComponents componentLabeller = new RensaviaComponentLabeller();

        public void ApplyNames(bool includePrefix)
        {
            RensaviaIOCollection.nameGenerator.ApplyNames(this, includePrefix);
        }

        /// <summary>
        /// Wraps the index at each card boundary and maps it to the odd channel of a stereo pair,
        /// e.g. ioIndex 5 gives 5 % 4 = 1, then 1 * 2 + 1 = 3, the pair 3/4.
        /// </summary>
        private static int GetFirstChannel(int ioIndex)
        {
            return ioIndex % 4 * 2 + 1;
        }

        private sealed class RensaviaDeviceIOBuilder : DeviceIOBuilder
        {
            private RensaviaDeviceIOBuilder()
            {
            }

            public static readonly RensaviaIOCollection.RensaviaDeviceIOBuilder Instance = new RensaviaIOCollection.RensaviaDeviceIOBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // Names are always generated with their card prefix here, so the IO count is the
                // number of prefixes times IOPerCard, and each name's position becomes the IO
                // index.
                return RensaviaIOCollection.nameGenerator.GenerateNames(true)
                    .Select((name, index) => RensaviaIOCollection.RensaviaDeviceIOBuilder.CreateIo(ioFamilyProfile, index, name))
                    .Select(io => new DeviceIO(io, RensaviaIOCollection.RensaviaDeviceIOBuilder.CreateComponents(io)))
                    .ToArray<DeviceIO>();
            }

            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // IO numbers are 1-based: the first generated name becomes IO 1.
                ushort number = (ushort)(index + 1);
                return new Io(profile.Slot, number, profile.IoStyle, name, Signals.Play, 1u);
            }

            private static Component[] CreateComponents(Io io)
            {
                // Treats Index as the 1-based IO number and subtracts one to recover the
                // zero-based index that GetFirstChannel expects.
                int ioIndex = ((Domain)io).Index - 1;
                int firstChannel = RensaviaIOCollection.GetFirstChannel(ioIndex);
                // Each RENSAVIA IO gets exactly two single-channel components, labelled with
                // consecutive channels from firstChannel, matching the "n/n+1" IO name.
                return Enumerable.Range(0, 2)
                    .Select(offset => new
                    {
                        componentNumber = (ushort)(offset + 1),
                        name = RensaviaIOCollection.componentLabeller.GetShortLabel(firstChannel + offset)
                    })
                    .Select(entry => new Component(io, entry.componentNumber, entry.name, Signals.Play, 1u))
                    .ToArray<Component>();
            }
        }

        private sealed class RensaviaIONameGenerator : IONameGenerator
        {
            public RensaviaIONameGenerator()
            {
            }

            /// <summary>
            /// The index is global across cards; GetFirstChannel wraps it, so index 4 on the second
            /// card is named "1/2" again.
            /// </summary>
            protected override string GetIOName(int index)
            {
                int firstChannel = RensaviaIOCollection.GetFirstChannel(index);
                return string.Format("{0}/{1}", firstChannel, firstChannel + 1);
            }
        }
    }
    internal sealed class MonoIOCollection : DeviceIOCollection
    {
        public const Signals SignalType = Signals.Play;
        public const int IOPerCard = 16;
        public const int ComponentsPerIO = 1;
        public const int ChannelsPerComponent = 1;
        public MonoIOCollection(SubHost subHost) : base(subHost, MonoIOCollection.MonoDeviceIOBuilder.Instance)
        {
        }

        private static readonly IONameGenerator nameGenerator = new MonoIOCollection.MonoIONameGenerator
        {
            ComponentsPerIO = 1,
            IOPerCard = 16
        };

        public void ApplyNames(bool includePrefix)
        {
            MonoIOCollection.nameGenerator.ApplyNames(this, includePrefix);
        }

        private sealed class MonoDeviceIOBuilder : DeviceIOBuilder
        {
            private MonoDeviceIOBuilder()
            {
            }

            public static readonly MonoIOCollection.MonoDeviceIOBuilder Instance = new MonoIOCollection.MonoDeviceIOBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                return MonoIOCollection.nameGenerator.GenerateNames(true)
                    .Select((name, index) => MonoIOCollection.MonoDeviceIOBuilder.CreateIo(ioFamilyProfile, index, name))
                    .Select(io => new DeviceIO(io, new Component[]
                    {
                            MonoIOCollection.MonoDeviceIOBuilder.CreateComponent(io)
                    }))
                    .ToArray<DeviceIO>();
            }

            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                ushort number = (ushort)(index + 1);
                return new Io(profile.Slot, number, profile.IoStyle, name, Signals.Play, 1u);
            }

            private static Component CreateComponent(Io io)
            {
                // A mono IO carries a single component that is always numbered 1 and labelled "1".
                return new Component(io, 1, "1", Signals.Play, 1u);
            }
        }

        private sealed class MonoIONameGenerator : IONameGenerator
        {
            public MonoIONameGenerator()
            {
            }

            protected override string GetIOName(int index)
            {
                // Wraps the global index per card, e.g. index 17 gives 17 % 16 + 1 = 2, so every
                // card names its IOs "1" to "16".
                return (index % this.IOPerCard + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    internal abstract class IONameGenerator
    {
        private int ioPerCard;

        private int componentsPerIO;

        protected abstract string GetIOName(int index);

        protected IONameGenerator()
        {
        }

        public int IOPerCard
        {
            get
            {
                return this.ioPerCard;
            }
            set
            {
                this.ioPerCard = value;
            }
        }

        public int ComponentsPerIO
        {
            get
            {
                return this.componentsPerIO;
            }
            set
            {
                this.componentsPerIO = value;
            }
        }

        /// <summary>
        /// Inputs and outputs are each zipped from the start of the same name list, so both get
        /// identical names; Zip stops at the shorter side, leaving surplus IOs with their old
        /// names.
        /// </summary>
        public void ApplyNames(DeviceIOCollection collection, bool includePrefix)
        {
            string[] names = this.GenerateNames(includePrefix).ToArray<string>();
            foreach (var entry in new IEnumerable<DeviceIO>[] { collection.Inputs, collection.Outputs }
                .Select(deviceIOs => deviceIOs.Select(deviceIO => deviceIO.NetIO))
                .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name })))
            {
                ((Domain)entry.io).Name = entry.name;
            }
        }

        public IEnumerable<string> GenerateNames(bool includePrefix)
        {
            // Each prefix owns a contiguous block of indexes, e.g. for a Mono generator the second
            // prefix covers indexes 16 to 31, with that prefix prepended only when includePrefix
            // is true.
            return Constants.IOCardNamePrefixes.SelectMany((prefix, cardIndex) =>
                Enumerable.Range(cardIndex * this.IOPerCard, this.IOPerCard)
                    .Select(new Func<int, string>(this.GetIOName))
                    .Select(name => includePrefix ? prefix + name : name));
        }
    }
    internal sealed class InternalMadiIoRange : MadiIoRange
    {
        private readonly IEnvironment environment;

        public InternalMadiIoRange(IEnvironment environment) : base(PRIRORA.AudioEngineLib.AudioEngine.InternalMadiConnectorIndices, ConsoleSampleRateStatus.Instance, default(TdmScheme))
        {
            this.environment = environment;
        }

        public RouterCardHost[] CreateRouterCardHosts()
        {
            // A connector's position in MadiConnectors becomes the index of its RouterCardHost.
            return base.MadiConnectors.Select(new Func<MadiConnector, int, RouterCardHost>(this.CreateRouterCardHost)).ToArray<RouterCardHost>();
        }

        private RouterCardHost CreateRouterCardHost(MadiConnector connector, int index)
        {
            return new RouterCardHost(index, this.environment, connector);
        }
    }
}
