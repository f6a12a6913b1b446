/*
 * Describes device IO laid out as cards of 16 single-component IOs, each labelled 1 to 16 within
 * its card and optionally prefixed with its card's name prefix. The private builder turns the
 * prefixed name sequence into Io objects numbered from 1 across all cards, each with one component
 * named "1". OrderWindow renames existing inputs and outputs through the same labeler.
 */
using System.Globalization;
using System.Linq;

using PRIRORA.ConsoleIO.Controls;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    internal sealed class MenuCollectionConditionInfo:DeviceIOCollection
    {
        public MenuCollectionConditionInfo(SubHost subHost):base(subHost, IoBuilder.Instance)
        {
        }
        public const Signals
            activeLine = Signals.LightGreen;
        /// <summary>
        /// nextHandler is the IO count per card used by the labeler. reasonSet is the component
        /// count per IO and is also the last argument to every Io and Component.
        /// </summary>
        public const int
            nextHandler = 16,
            reasonSet = 1,
            currentCaption = unchecked((int) 1);

        /// <summary>
        /// A shared static labeler, also used by the static builder, with 16 IOs per card and one
        /// component per IO.
        /// </summary>
        private static readonly MethodListConditionInfo ioLabeler=new ChannelLabeler() {ComponentsPerIO =reasonSet, IOPerCard = nextHandler};

        #region Operations
        /// <summary>
        /// With withPrefix false only bare numbers 1 to 16 are written, so names repeat on every
        /// card.
        /// </summary>
        public void OrderWindow(bool withPrefix)
        {
            ioLabeler.ApplyNames(this, withPrefix);
        }
        #endregion
        #region DeviceIOBuilder

        private sealed class IoBuilder : DeviceIOBuilder
        {
            private IoBuilder(){}

            public static readonly IoBuilder
                Instance=new IoBuilder();
            /// <summary>
            /// Yields one DeviceIO per generated name, so the count is the number of card prefixes
            /// times 16.
            /// </summary>
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                return ioLabeler.
                    GetNames(true).
                    Select((name,
                            index) => CreateIo(ioFamilyProfile, index, name)).
                    Select(io => new DeviceIO(io, new[] {CreateComponent(io)}))
                    .ToArray();
            }
            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // The number runs across cards: index 0 gives 1, and index 16, the first IO of the
                // second card, gives 17.
                ushort
                    ioNumber = unchecked((ushort) (index + 1));
                return new Io(profile.Slot, ioNumber,
                              profile.IoStyle, name, activeLine,
                              reasonSet);
            }
            private static Component CreateComponent(Io io)
            {
                return new Component(io, unchecked((ushort) 1),
                                     "1", activeLine, reasonSet);
            }
        }

        #endregion
        #region ComponentLabeler

        private sealed class ChannelLabeler : MethodListConditionInfo
        {
            public ChannelLabeler() { }
            protected override string GetLabel(int ioIndex)
            {
                // Turns the global index into a per-card number, for example ioIndex 17 gives 17 %
                // 16 = 1, then "2".
                return (1 + ioIndex % IOPerCard).ToString(CultureInfo.InvariantCulture);
            }
        }

        #endregion
    }
}
