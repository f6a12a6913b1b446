using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Services.Logicals;
using PRIRORA.SolraLor.Tagging;
using Xunit;

namespace PRIRORA.Tests.SolraLorNetworkClientServices
{
    /// <summary>
    /// The filters the query service answers GetLogicals with.
    /// </summary>
    public class LogicalsFilteringTests
    {
        private static readonly SubHost Logicals = new SubHost(new Host(new HostID(0x12910), "Logicals"), 0xFFFE, "Logicals");

        private static Slot SlotOf(ushort index, IoStyle ioStyle, params ITag[] tags)
        {
            var slot = new Slot(Logicals, index, index.ToString());
            new Io(slot, 1, ioStyle, "1", Signals.Audio, 1);
            slot.SetOrAddTags(tags);
            return slot;
        }

        [Fact]
        public void OnlyTheLogicalsOfTheStyleAskedForPassAndNoStyleLetsAllThrough()
        {
            Slot[] logicals = { SlotOf(1, IoStyle.Source), SlotOf(2, IoStyle.Destination), SlotOf(3, IoStyle.Source) };

            Assert.Equal(new[] { logicals[0], logicals[2] }, logicals.FilterLogicalsByIoStyle(IoStyle.Source));
            Assert.Same(logicals, logicals.FilterLogicalsByIoStyle(IoStyle.None));
        }

        [Fact]
        public void TagNamesPickTheLogicalsCarryingAnyOfThemAndNoNamesPickTheOnesWithoutGlobalTags()
        {
            var band = new GlobalTagReference(new GlobalTag(1, "Band", false));
            var local = new Tag("Spare");
            Slot[] logicals = { SlotOf(4, IoStyle.Source, band), SlotOf(5, IoStyle.Source, local), SlotOf(6, IoStyle.Source) };

            Assert.Equal(new[] { logicals[0], logicals[1] }, logicals.FilterLogicalsByTags(new[] { "band", "Spare" }, false));
            Assert.Equal(new[] { logicals[2] }, logicals.FilterLogicalsByTags(new[] { "Band", "Spare" }, true));
            Assert.Equal(new[] { logicals[1], logicals[2] }, logicals.FilterLogicalsByTags(null, false));
            Assert.Equal(new[] { logicals[0] }, logicals.FilterLogicalsByTags(null, true));
        }
    }
}
