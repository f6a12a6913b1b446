/*
 * Defines two emulated audio IO collections whose IOs and components are generated from a naming
 * scheme. Each collection passes a singleton Builder to the DeviceIOCollection base. That builder
 * asks the static IoNamer for prefixed names, creates one Io per name with a 1-based number and
 * attaches components to it. ApplyNames later uses the same namer to rename existing inputs and
 * outputs, with or without the card prefix. RensaviaIoRange pairs consecutive channels into IOs of
 * two components each, while LineIoRange makes single-component IOs numbered per card.
 */
using System;
using System.Globalization;
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RouterCard.Engine.Hardware;

using LocalIO = PRIRORA.LocalIO;

namespace PRIRORA.LocalIO.Emulator
{
    internal sealed class RensaviaIoRange : DeviceIOCollection
    {
        public RensaviaIoRange(SubHost subHost)
            : base(subHost, Builder.Instance)
        {
        }

        /// <summary>
        /// With IOPerCard set to 4, GetNames yields four names for every card prefix, and the
        /// Builder creates one Io for each of those names.
        /// </summary>
        static readonly IoNamer Namer =
            new RensaviaNamer()
            {
                IOPerCard = 4,
                ComponentsPerIO = 2
            };

        static readonly ILabelsComponents Labeller = new RensaviaComponentLabeller();

        public void ApplyNames(bool withPrefix)
        {
            Namer.ApplyNames(this, withPrefix);
        }

        /// <summary>
        /// Maps a zero-based IO index to its first channel and restarts for each card of four:
        /// index 5 gives 5 % 4 = 1, then 1 * 2 + 1 = 3, so that IO covers channels 3 and 4.
        /// </summary>
        static int FirstChannel(int index)
        {
            return index % 4 * 2 + 1;
        }

        sealed class Builder : DeviceIOBuilder
        {
            /// <summary>
            /// The private constructor leaves Instance as the only builder, and the collection's
            /// constructor hands that instance to the base.
            /// </summary>
            Builder()
            {
            }

            public static readonly Builder Instance = new Builder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                return Namer.GetNames(true)
                    .Select((name, index) => BuildIo(ioFamilyProfile, index, name))
                    .Select(io => new DeviceIO(io, BuildComponents(io)))
                    .ToArray();
            }

            static Io BuildIo(IoFamilyProfile profile, int index, string name)
            {
                // Numbers run 1-based across all cards, so index 4 becomes IO number 5 while its
                // name restarts at 1/2.
                var ioNumber = (ushort)(index + 1);

                return new Io(
                    profile.Slot,
                    ioNumber,
                    profile.IoStyle,
                    name,
                    RensaviaIoRange.SignalType,
                    1u);
            }

            static Component[] BuildComponents(Io io)
            {
                // Undoes the 1-based numbering from BuildIo to get the zero-based position
                // FirstChannel expects: IO number 3 gives index 2 and first channel 5.
                int ioIndex = io.Index - 1;
                int firstChannel = RensaviaIoRange.FirstChannel(ioIndex);

                // Builds two components numbered 1 and 2, labelled by the labeller for the IO's
                // two consecutive channels, for example 5 and 6.
                return Enumerable.Range(0, 2)
                    .Select(offset => new
                    {
                        componentNumber = (ushort)(offset + 1),
                        name = Labeller.GetShortLabel(firstChannel + offset),
                    })
                    .Select(component => new Component(
                        io,
                        component.componentNumber,
                        component.name,
                        RensaviaIoRange.SignalType,
                        1u))
                    .ToArray();
            }
        }

        sealed class RensaviaNamer : IoNamer
        {
            public RensaviaNamer()
            {
            }

            protected override string GetIoName(int index)
            {
                // Names an IO after its channel pair: index 1 gives first channel 3 and the name
                // 3/4.
                int num = RensaviaIoRange.FirstChannel(index);

                return string.Format("{0}/{1}", num, num + 1);
            }
        }

        public const Signals SignalType = Signals.Audio;

        public const int IosPerCard = 4;
        public const int ComponentsPerIo = 2;
        public const int CardCount = 1;
    }

    internal sealed class LineIoRange : DeviceIOCollection
    {
        public LineIoRange(SubHost subHost)
            : base(subHost, Builder.Instance)
        {
        }

        static readonly IoNamer Namer =
            new LineNamer()
            {
                IOPerCard = LineIoRange.IosPerCard,
                ComponentsPerIO = LineIoRange.ComponentsPerIo,
            };

        public void ApplyNames(bool withPrefix)
        {
            Namer.ApplyNames(this, withPrefix);
        }

        sealed class Builder : DeviceIOBuilder
        {
            Builder()
            {
            }

            public static readonly Builder Instance = new Builder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // Follows the same path as the other builder, except that each IO gets exactly one
                // component.
                return Namer.GetNames(true)
                    .Select((name, index) => BuildIo(ioFamilyProfile, index, name))
                    .Select(io => new DeviceIO(io, new[] { BuildComponent(io) }))
                    .ToArray();
            }

            static Io BuildIo(IoFamilyProfile profile, int index, string name)
            {
                var ioNumber = (ushort)(index + 1);

                return new Io(
                    profile.Slot,
                    ioNumber,
                    profile.IoStyle,
                    name,
                    LineIoRange.SignalType,
                    1u);
            }

            static Component BuildComponent(Io io)
            {
                // Every line IO's only component has number 1 and the name "1".
                return new Component(
                    io,
                    (ushort)1,
                    "1",
                    LineIoRange.SignalType,
                    1u);
            }
        }

        sealed class LineNamer : IoNamer
        {
            public LineNamer()
            {
            }

            protected override string GetIoName(int index)
            {
                // Numbering restarts at 1 on each card: with 16 IOs per card, index 17 gives 17 %
                // 16 + 1 = 2.
                return (index % IOPerCard + 1).ToString(CultureInfo.InvariantCulture);
            }
        }

        public const Signals SignalType = Signals.Audio;

        public const int IosPerCard = 16;
        public const int ComponentsPerIo = 1;
        public const int CardCount = 1;
    }
}
