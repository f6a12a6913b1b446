/*
 * Defines two device IO collections whose IOs are built from a static namer. One has four IOs per
 * card with two components each, named by channel pairs. The other has sixteen IOs per card with
 * one component each, named by position on the card. Each nested builder turns the namer's
 * prefixed names into numbered IOs, and DisposeSelection later rewrites those names, with or
 * without the card prefix, through the same namer.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;

namespace LocalIO
{
    internal sealed class PartitionMemoryResolver : DeviceIOCollection
    {
        public const Signals variableToken = Signals.User2;
        public const int activeCancel = 4;
        public const int uriInitialized = 2;
        public const int dataEnabled = 1;

        public PartitionMemoryResolver(SubHost host)
            : base(host, RensaviaDeviceIOBuilder.Instance)
        {
        }

        /// <summary>
        /// Static initialisation finishes before the first instance is constructed, so Namer is set
        /// by the time the builder passed to the base constructor can use it.
        /// </summary>
        private static readonly LineAttributeMemoryResolver Namer = new RensaviaLineNamer
                                                                    {
                                                                            ComponentsPerIO = 2,
                                                                            IOPerCard = 4
                                                                    };

        private static readonly ILabelsComponents Labeller = new RensaviaComponentLabeller();

        /// <summary>
        /// Rewrites the NetIO names of the built inputs and outputs, dropping the card prefix when
        /// withPrefix is false.
        /// </summary>
        public void DisposeSelection(bool withPrefix)
        {
            Namer.CopyResource(this, withPrefix);
        }

        /// <summary>
        /// Maps a global index to the first channel of its pair within the card: index 5 gives 5 %
        /// 4 = 1, then 1 * 2 + 1 = 3.
        /// </summary>
        private static int RensaviaToChannel(int rensaviaIndex)
        {
            return (rensaviaIndex % 4) * 2 + 1; // rensavia to channel number
        }

        private sealed class RensaviaDeviceIOBuilder : DeviceIOBuilder
        {
            private RensaviaDeviceIOBuilder()
            {
            }

            public static readonly RensaviaDeviceIOBuilder Instance = new RensaviaDeviceIOBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // Names are always built with the card prefix here; the index is global across
                // cards and IO numbers are 1-based, so the second card's first IO, at index 4,
                // becomes IO 5.
                return Namer.CheckPath(true)
                            .Select((name, index) => CreateIo(ioFamilyProfile,
                                                              index,
                                                              name))
                            .Select(io => new DeviceIO(io, CreateComponents(io)))
                            .ToArray();
            }

            private static Io CreateIo( IoFamilyProfile profile, int index,
                                        string name)
            {
                var ioNumber = (ushort) (index + 1);
                return new Io(profile.Slot, ioNumber, profile.IoStyle, name, Signals.User2, dataEnabled);
            }

            private static Component[] CreateComponents(Io io)
            {
                // Turns the 1-based IO number back into the 0-based index that RensaviaToChannel
                // expects.
                int index = io.Index - 1;
                var rensaviaNumber = RensaviaToChannel(index);

                // uriInitialized is 2, giving components 1 and 2, labelled by GetShortLabel of
                // rensaviaNumber and rensaviaNumber + 1; for the IO at index 5 those are channels
                // 3 and 4.
                return Enumerable.Range(0, uriInitialized)
                                 .Select(i => new
                                              {
                                                      componentNumber = (ushort) (i + 1),
                                                      name = Labeller.GetShortLabel(rensaviaNumber + i)
                                              })
                                 .Select(c => new Component(io, c.componentNumber, c.name, Signals.User2, dataEnabled))
                                 .ToArray();
            }
        }

        private sealed class RensaviaLineNamer : LineAttributeMemoryResolver
        {
            public RensaviaLineNamer()
            {
            }

            protected override string LoadEditor(int index)
            {
                var rensaviaNumber = RensaviaToChannel(index);
                // Index 5 is named "3/4", and on every card the four names are 1/2, 3/4, 5/6 and
                // 7/8.
                return string.Format("{0}/{1}", rensaviaNumber, rensaviaNumber + 1); // rensavia to channel number
            }
        }
    }

    internal sealed class RegistryConverterMemoryResolver : DeviceIOCollection
    {
        public const Signals variableToken = Signals.User2;
        public const int activeCancel = 16;
        public const int uriInitialized = 1;
        public const int dataEnabled = 1;

        public RegistryConverterMemoryResolver(SubHost host)
            : base(host, LineDeviceIOBuilder.Instance)
        {
        }

        /// <summary>
        /// The same initialisation order holds here as for the four-IO namer.
        /// </summary>
        private static readonly LineAttributeMemoryResolver Namer = new LineNamer
                                                                    {
                                                                            ComponentsPerIO = 1,
                                                                            IOPerCard = 16
                                                                    };

        /// <summary>
        /// Performs the same renaming as the other collection, using the sixteen-per-card names.
        /// </summary>
        public void DisposeSelection(bool withPrefix)
        {
            Namer.CopyResource(this, withPrefix);
        }

        private sealed class LineDeviceIOBuilder : DeviceIOBuilder
        {
            private LineDeviceIOBuilder()
            {
            }

            public static readonly LineDeviceIOBuilder Instance = new LineDeviceIOBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                return Namer.CheckPath(true)
                            .Select((name, index) => CreateIo(ioFamilyProfile,
                                                              index,
                                                              name))
                            .Select(io => new DeviceIO(io, new[] { CreateComponent(io) }))
                            .ToArray();
            }

            private static Io CreateIo( IoFamilyProfile profile, int index,
                                        string name)
            {
                // IO numbers are 1-based across all cards, so index 16, the first IO of the second
                // card, becomes IO 17.
                var ioNumber = (ushort) (index + 1);
                return new Io(profile.Slot, ioNumber, profile.IoStyle, name, Signals.User2, dataEnabled);
            }

            /// <summary>
            /// Every IO gets this single component, numbered 1 and named "1", whatever its
            /// position.
            /// </summary>
            private static Component CreateComponent(Io io)
            {
                return new Component(io, 1, "1", Signals.User2, dataEnabled);
            }
        }

        private sealed class LineNamer : LineAttributeMemoryResolver
        {
            public LineNamer()
            {
            }

            protected override string LoadEditor(int index)
            {
                // The number restarts on each card: index 17 gives 17 % 16 + 1 = 2, so the second
                // card's second IO is named "2", which CheckPath then prefixes.
                return (index % IOPerCard + 1).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
