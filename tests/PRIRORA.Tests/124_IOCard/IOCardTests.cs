using System;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.IOCard
{
    public class AnalogueIOTests
    {
        private static Configuration Analogue(ushort adcs, ushort dacs) =>
            new Configuration(Variant.V023) { NumAdcs = adcs, NumDacs = dacs };

        private static TestCardsHost TwoCards(out AnalogueIO analogue)
        {
            var host = new TestCardsHost(Analogue(2, 2), Analogue(2, 1));
            analogue = new AnalogueIO(host, host.NewDeviceIOs(IoStyle.Source, 8), host.NewDeviceIOs(IoStyle.Destination, 8));
            return host;
        }

        [Fact]
        public void EachCardTakesItsConvertersInTurnAndTheirNamesLiveInHostMemory()
        {
            using (var host = TwoCards(out var analogue))
            {
                Assert.Equal(new[] { 1, 2 }, host.HostedIOCards[0].DeviceInputs.Select(io => (int)io.Number));
                Assert.Equal(new[] { 3, 4 }, host.HostedIOCards[1].DeviceInputs.Select(io => (int)io.Number));
                Assert.Equal(3, host.Dacs().Count());
                Assert.Equal(7, host.AllIO().Count());

                Assert.Equal(190u + 160 + 10, analogue.GetAdcName(3).LocalAddress);
                Assert.Equal(510u + 160, analogue.GetDacName(2).LocalAddress);
                Assert.Null(analogue.GetAdcName(4));
                Assert.Null(analogue.GetDacName(3));
            }
        }

        [Fact]
        public void AdcSettingsGoToTheAdcAtTheirGlobalIndexAndIntoCardMemory()
        {
            using (var host = TwoCards(out _))
            {
                Assert.True(host.TryApplyIOSettings(3, new AdcSettings { PhantomPower = true, Pad = true, Gain = 20 }));

                // Card 1 at 0x140: its second ADC's gain word at +2+1 (bit 14 set: high sensitivity
                // is off, active low), the switch words at +34...
                Assert.Equal(0x4000 | 1638, host.Word(0x140 + 3));
                Assert.Equal(0x0002, host.Word(0x140 + 34));
                Assert.Equal(0x0002, host.Word(0x140 + 36));
                Assert.Equal(0x0000, host.Word(0x100 + 34));

                var settings = host.AdcSettings().ElementAt(3);
                Assert.True(settings.PhantomPower);
                Assert.True(settings.Pad);
                Assert.False(settings.Limiter);
                Assert.Equal(20, settings.Gain, 1);
                Assert.False(host.TryApplyIOSettings(4, new AdcSettings { Pad = true }));
            }
        }

        [Fact]
        public void SettingsAtANegativeIndexReachNoAdc()
        {
            using (var host = TwoCards(out _))
            {
                Assert.False(host.TryApplyIOSettings(-1, new AdcSettings { PhantomPower = true }));

                Assert.Equal(0x0000, host.Word(0x100 + 34));
                Assert.False(host.AdcSettings().First().PhantomPower);
            }
        }

        [Fact]
        public void AListOfSettingsIsAppliedByPosition()
        {
            using (var host = TwoCards(out _))
            {
                var stageBox = new StageBoxSettingsForTest
                {
                    Adcs = new[] { new AdcSettings(), new AdcSettings { Limiter = true } },
                    Dacs = new[] { new DacSettings(), new DacSettings(), new DacSettings { Gain = -6 } }
                };

                Assert.True(host.TryApplySettings(0, stageBox));

                Assert.Equal(0x0002, host.Word(0x100 + 38));
                Assert.Equal(-6, host.DacSettings().Last().Gain, 1);
            }
        }

        private sealed class StageBoxSettingsForTest : IHasAdcSettings, IHasDacSettings
        {
            public AdcSettings[] Adcs { get; set; }

            public DacSettings[] Dacs { get; set; }
        }

        [Fact]
        public void AttentionClearAllClearsTheAttentionOfEveryAdc()
        {
            using (var host = TwoCards(out _))
            {
                for (var i = 0; i < 4; i++)
                    host.ApplyAdcSettings(i, new AdcSettings { Attention = true });
                Assert.Equal(0x0003, host.Word(0x100 + 35));

                Assert.False(host.AttentionClearAll.RequestSet(false));
                Assert.True(host.AttentionClearAll.RequestSet(true));

                Assert.Equal(0, host.Word(0x100 + 35));
                Assert.Equal(0, host.Word(0x140 + 35));
                Assert.All(host.AdcSettings(), s => Assert.False(s.Attention));
            }
        }
    }
}
