using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.IOCard
{
    public class AdcGainTests
    {
        private const uint GainWord = 0x100 + 2;
        private const uint PadWord = 0x100 + 36;
        private const ushort HighSensitivityOff = 0x4000;

        private static TestCardsHost OneAdc(out CardInput adc)
        {
            var host = new TestCardsHost(new Configuration(Variant.V023) { NumAdcs = 1 });
            new AnalogueIO(host, host.NewDeviceIOs(IoStyle.Source, 1), host.NewDeviceIOs(IoStyle.Destination, 0));
            adc = host.HostedIOCards[0].Adcs.Single();
            return host;
        }

        [Fact]
        public void GainIsWrittenAsAnInverseWordAndFollowsTheOperatingLevel()
        {
            using (var host = OneAdc(out var adc))
            {
                Assert.Equal(HighSensitivityOff | 0x3FFF, host.Word(GainWord));

                Assert.True(adc.GainParameter.RequestSet(20));
                Assert.Equal(HighSensitivityOff | 1638, host.Word(GainWord));

                // Above the 55 dB range the gain is limited, and the word never drops below 29.
                adc.GainParameter.RequestSet(80);
                Assert.Equal(55, adc.GainParameter.FormattedValue, 2);
                Assert.Equal(HighSensitivityOff | 29, host.Word(GainWord));

                adc.GainParameter.RequestSet(20);
                host.Level.Value = 4;
                Assert.Equal(4, adc.GainParameter.LowerLimitDecibels);
                Assert.Equal(HighSensitivityOff | 2596, host.Word(GainWord));

                Assert.True(adc.ApplySettings(new AdcSettings { HighSensitivity = true }));
                Assert.Equal(2596, host.Word(GainWord));
            }
        }

        [Fact]
        public void PadAndLowSensitivityOffsetTheGainOnceTheDeviceConfirmsThem()
        {
            using (var host = OneAdc(out var adc))
            {
                var card = host.HostedIOCards[0];
                adc.GainParameter.RequestSet(20);
                adc.ApplySettings(new AdcSettings { Pad = true });

                Assert.Equal(-35.1, adc.GainOffsetParameter.FormattedValue, 2);
                Assert.False(adc.AchievedGainOffsetParameter.IsEnabled);
                Assert.False(adc.AchievedGainParameter.IsEnabled);

                host.DeviceWrites(card, PadWord, 0x0001);
                host.DeviceWrites(card, GainWord, HighSensitivityOff | 1638);

                Assert.True(adc.AchievedGainOffsetParameter.IsEnabled);
                Assert.Equal(-35.1, adc.AchievedGainOffsetParameter.FormattedValue, 2);
                Assert.True(adc.AchievedGainParameter.IsEnabled);
                Assert.Equal(20 - 35.1, adc.AchievedGainParameter.FormattedValue, 1);

                host.DeviceWrites(card, GainWord, 1638);
                Assert.Equal(20 - 20, adc.AchievedGainParameter.FormattedValue, 1);
            }
        }

        [Fact]
        public void AGainTheDeviceReportsAgainstTheRequestIsWrittenBackButShownAsAchieved()
        {
            using (var host = OneAdc(out var adc))
            {
                var card = host.HostedIOCards[0];
                adc.GainParameter.RequestSet(20);
                host.DeviceWrites(card, PadWord, 0x0000);

                host.DeviceWrites(card, GainWord, HighSensitivityOff | 29);

                Assert.Equal(HighSensitivityOff | 1638, host.Word(GainWord));
                Assert.Equal(20, adc.GainParameter.FormattedValue, 2);
                Assert.Equal(55.04 - 15.1, adc.AchievedGainParameter.FormattedValue, 1);
            }
        }

        [Fact]
        public void DacGainSettingsReachTheDacsGainWord()
        {
            var host = new TestCardsHost(new Configuration(Variant.V023) { NumDacs = 2 });
            using (host)
            {
                new AnalogueIO(host, host.NewDeviceIOs(IoStyle.Source, 0), host.NewDeviceIOs(IoStyle.Destination, 2));
                var changes = new List<DacSettings>();
                host.HostedIOCards[0].DeviceOutputs.Last().SettingsChanged += (s, e) => changes.Add((DacSettings)e.Settings);

                Assert.Equal(816, host.Word(0x100 + 18));
                Assert.True(host.ApplyDacSettings(1, new DacSettings { Gain = -6 }));

                Assert.Equal(409, host.Word(0x100 + 19));
                Assert.Equal(-6, changes.Single().Gain, 1);
                Assert.False(changes.Single().FieldIsSet(DacSettings.Fields.Name));
                Assert.False(host.ApplyDacSettings(1, null));
            }
        }
    }

    public class RensaviaPairTests
    {
        private static TestCardsHost RensaviaCard()
        {
            var host = new TestCardsHost(new Configuration(Variant.V053) { NumRensaviaInputs = 4, NumRensaviaOutputs = 4 });
            new RensaviaIO(host, host.NewDeviceIOs(IoStyle.Source, 4), host.NewDeviceIOs(IoStyle.Destination, 4));
            return host;
        }

        [Fact]
        public void SwitchingSrcOffHoldsClockAndRateAtTheirDefaultsUntilItIsBackOn()
        {
            using (var host = RensaviaCard())
            {
                Assert.Equal(2, host.RensaviaOutputPairs().Count());
                Assert.True(host.ApplyRensaviaOutputPairSettings(1, new RensaviaOutputPairSettings
                {
                    Clock = RensaviaOutputPairSettings.ClockSelection.FromRx,
                    RateSelection = RensaviaOutputPairSettings.Rate.X2
                }));
                Assert.Equal(0x0002, host.Word(0x100 + 52));
                Assert.Equal(2 << 2, host.Word(0x100 + 54));

                host.ApplyRensaviaOutputPairSettings(1, new RensaviaOutputPairSettings { SrcEnabled = false });

                var off = host.RensaviaOutputPairSettings().Last();
                Assert.Equal(RensaviaOutputPairSettings.ClockSelection.Internal, off.Clock);
                Assert.Equal(RensaviaOutputPairSettings.Rate.Default, off.RateSelection);
                Assert.Equal(0xFFFD, host.Word(0x100 + 51));
                Assert.Equal(0, host.Word(0x100 + 52));
                Assert.Equal(0, host.Word(0x100 + 54));

                host.ApplyRensaviaOutputPairSettings(1, new RensaviaOutputPairSettings { SrcEnabled = true });

                var on = host.RensaviaOutputPairSettings().Last();
                Assert.Equal(RensaviaOutputPairSettings.ClockSelection.FromRx, on.Clock);
                Assert.Equal(RensaviaOutputPairSettings.Rate.X2, on.RateSelection);
            }
        }

        [Fact]
        public void LockStatusComesFromTheDeviceOnly()
        {
            using (var host = RensaviaCard())
            {
                var card = host.HostedIOCards[0];
                // One SRC bit for each pair the word can hold, all enabled to start with.
                Assert.Equal(0xFFFF, host.Word(0x100 + 50));

                host.ApplyRensaviaInputPairSettings(0, new RensaviaInputPairSettings { SrcEnabled = false, LockStatus = true });
                Assert.Equal(0xFFFE, host.Word(0x100 + 50));
                Assert.False(host.RensaviaInputPairSettings().First().LockStatus);

                host.DeviceWrites(card, 0x100 + 53, 0x0001);

                Assert.True(host.RensaviaInputPairSettings().First().LockStatus);
                Assert.False(host.RensaviaInputPairSettings().Last().LockStatus);
            }
        }

        [Fact]
        public void ClockSelectionMapsToTheClockBitAndBack()
        {
            Assert.True(RensaviaOutputPairSettings.ClockSelection.FromRx.ToBool());
            Assert.Equal(RensaviaOutputPairSettings.ClockSelection.Internal, false.ToClockSelect());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((RensaviaOutputPairSettings.ClockSelection)7).ToBool());
        }
    }

    public class CardStateTests
    {
        [Fact]
        public void TheCardsIOsAreOnlineWhileItIsActiveAndItRewritesTestModeOnBecomingActive()
        {
            using (var host = new TestCardsHost(new Configuration(Variant.V023) { NumAdcs = 2 }))
            {
                var card = host.HostedIOCards[0];
                new AnalogueIO(host, host.NewDeviceIOs(IoStyle.Source, 2), host.NewDeviceIOs(IoStyle.Destination, 0));
                Assert.All(card.DeviceInputs, io => Assert.Equal(NetworkStatus.Offline, io.NetIO.NetStatus));

                host.MemoryWriter.WriteMemory(0x100 + 49, 0x5555);
                card.IsActive = true;

                Assert.All(card.DeviceInputs, io => Assert.Equal(NetworkStatus.Online, io.NetIO.NetStatus));
                Assert.Equal(0, host.Word(0x100 + 49));

                card.IsActive = false;
                Assert.All(card.DeviceInputs, io => Assert.Equal(NetworkStatus.Offline, io.NetIO.NetStatus));
            }
        }

        [Fact]
        public void StandardConfigurationsAreLookedUpByCardCode()
        {
            Assert.Same(Configuration.Standard023, Configuration.GetStandardConfiguration(19));
            Assert.Equal(16, Configuration.GetStandardConfiguration(18).NumAdcs);
            Assert.Equal(0, Configuration.GetStandardConfiguration(17).NumAdcs);
            Assert.Equal(Variant.V053, Configuration.GetStandardConfiguration(35).Variant);
            Assert.Null(Configuration.GetStandardConfiguration(20));
        }
    }
}
