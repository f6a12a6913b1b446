using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RouterCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Tests.IODeviceGenericControl;
using PRIRORA.Tests.RouterCard;
using Xunit;
using RackConfiguration = PRIRORA.RouterCard.Configuration;

namespace PRIRORA.Tests.LocalIOGenericControl
{
    /// <summary>
    /// The functions that the program's bootstrap makes for each internal router card, made as it makes
    /// them (card number, the router card and its first hosted I/O card) and reached through the assigner
    /// under the card's regularity and number. Each test takes its own card number.
    /// </summary>
    public class LocalIOGenericControlTests
    {
        private static readonly RackConfiguration AnalogueAndRensavia = RackConfiguration.Build(19, 35);

        private static readonly Assembly Part = Assembly.Load("LocalIO.GenericControl");

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static int s_next;

        private static object Make(string type, params object[] args)
        {
            TheAssigner();
            return Activator.CreateInstance(Part.GetType("LocalIO.GenericControl." + type, true),
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
        }

        private static EventAssignerControl Control(string function, int cardNumber, List<ValueEventArgs> displayed)
        {
            var control = new EventAssignerControl("LocalIOGenericControlTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => displayed.Add(e);
            TheAssigner().AssignById(control, new FunctionId(function, AssignerRegularity.PerInternalIO, cardNumber, 0));
            return control;
        }

        /// <summary>A router card online in its rack's memory, with its two cards' channels built.</summary>
        private static TestRackHost OnlineRack()
        {
            var host = new TestRackHost();
            var card = host.Build(AnalogueAndRensavia);
            TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(0, TestRackHost.Image())));
            var subHost = new SubHost(new Host(new HostID(0x143001), "Internal"), 1, "Audio");
            Func<int, IoStyle, IEnumerator<DeviceIO>> ios = (slot, style) => Enumerable.Range(1, 16)
                .Select(i => new DeviceIO(new Io(new Slot(subHost, (ushort)slot, slot.ToString()), (ushort)i, style, style + " " + i, Signals.Audio, 1)))
                .ToList()
                .GetEnumerator();
            card.BuildAnalogueIO(ios(1, IoStyle.Source), ios(1, IoStyle.Destination));
            card.BuildRensaviaIO(ios(2, IoStyle.Source), ios(2, IoStyle.Destination));
            return host;
        }

        private static bool IsOn(ValueEventArgs e) => ((LedValueEventArgs)e).LedStatus == LedValueEventArgs.On.LedStatus;

        [Fact]
        public void On_a_console_the_fitted_LED_follows_the_card_and_elsewhere_it_shows_the_card_fitted()
        {
            using (var host = new TestRackHost())
            {
                var card = host.Build(AnalogueAndRensavia);
                var cardDriver = card.HostedIOCards[1];
                var onConsole = new List<ValueEventArgs>();
                TestRackHost.OnAConsole(() => Make("IsFittedFunction", 31, cardDriver));
                Control("IsFitted", 31, onConsole);
                Assert.False(IsOn(onConsole.Last()));

                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(0, TestRackHost.Image())));
                Assert.True(IsOn(onConsole.Last()));

                // The second slot empties: the LED goes out.
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(11, 0)));
                Assert.False(cardDriver.IsFitted);
                Assert.False(IsOn(onConsole.Last()));

                // Off a console the same card is shown fitted and its changes are not followed.
                var offConsole = new List<ValueEventArgs>();
                Make("IsFittedFunction", 32, cardDriver);
                Control("IsFitted", 32, offConsole);
                Assert.True(IsOn(offConsole.Last()));
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(11, 35)));
                Assert.Single(offConsole);
            }
        }

        [Fact]
        public void The_settings_function_sends_all_the_cards_inputs_and_outputs_again_whenever_one_changes()
        {
            using (var host = OnlineRack())
            {
                var displayed = new List<ValueEventArgs>();
                Make("RouterCardIOSettingsAssignerFunction", 33, host.RouterCard);
                Control("IOSettings", 33, displayed);
                var settings = Assert.IsType<InternalIOSettings>(((DevicesSettingsValueEventArgs)displayed.Last()).DevicesSettings.Single());
                Assert.Equal(host.RouterCard.AdcSettings().Count(), settings.Adcs.Length);
                Assert.False(settings.Adcs[2].PhantomPower);

                // The rack reports phantom power on ADCs 2 and 3: the whole card is sent again.
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(30 + 34, 0x0006)));
                settings = (InternalIOSettings)((DevicesSettingsValueEventArgs)displayed.Last()).DevicesSettings.Single();
                Assert.True(settings.Adcs[1].PhantomPower && settings.Adcs[2].PhantomPower);
                Assert.False(settings.Adcs[0].PhantomPower);
            }
        }

        [Fact]
        public void A_control_changes_one_input_by_its_index_and_each_change_comes_back_with_that_index()
        {
            using (var host = OnlineRack())
            {
                var displayed = new List<ValueEventArgs>();
                Make("ChangeRouterCardIoSettingsAssignerFunction", 34, host.RouterCard);
                var control = Control("IOSettingsChange", 34, displayed);

                control.Send(new DeviceIOSettingsValueEventArgs { SettingsIndex = 1, Settings = new AdcSettings { PhantomPower = true } });
                Assert.Equal(0x0002, host.Word(30 + 34));

                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(30 + 34, 0x0006)));
                var echoed = displayed.OfType<DeviceIOSettingsValueEventArgs>().ToList();
                Assert.Contains(echoed, e => e.SettingsIndex == 2 && ((AdcSettings)e.Settings).PhantomPower);
            }
        }

        [Fact]
        public void Settings_the_card_cannot_take_are_refused_and_leave_its_memory_alone()
        {
            using (var host = OnlineRack())
            {
                var displayed = new List<ValueEventArgs>();
                Make("ChangeRouterCardIoSettingsAssignerFunction", 35, host.RouterCard);
                var control = Control("IOSettingsChange", 35, displayed);

                control.Send(new DeviceIOSettingsValueEventArgs { SettingsIndex = 1, Settings = "not settings" });
                control.Send(BoolValueEventArgs.True);
                Assert.Equal(0, host.Word(30 + 34));
            }
        }

        [Fact]
        public void The_DAC_gain_control_sets_every_DAC_of_the_card_to_its_gain()
        {
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                using (var host = OnlineRack())
                {
                    Make("RouterCardDacGainFunction", host.RouterCard, 40);
                    var control = Control("DacGain", 40, new List<ValueEventArgs>());
                    Assert.NotEmpty(host.RouterCard.Dacs());
                    Assert.All(host.RouterCard.Dacs(), dac => Assert.NotEqual(-6.0, dac.Settings.Gain));

                    control.Send(new RealValueEventArgs(-6.0));

                    Assert.All(host.RouterCard.Dacs(), dac => Assert.Equal(-6.0, dac.Settings.Gain));
                }
            }
            finally
            {
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        }

        [Fact]
        public void The_cards_ADC_inputs_are_put_on_the_gain_slots_of_its_number_in_order()
        {
            using (var host = OnlineRack())
            {
                CardDriver cardDriver = host.RouterCard.HostedIOCards[0];
                Make("AdcParametersControlSlots", cardDriver, 36);

                var prepared = new List<RealPrepareEventArgs>();
                var control = new EventAssignerControl("LocalIOGenericControlTests.Gain", AssignerRegularity.PerConsole, 0, 0);
                control.PrepareChanged += (s, e) => prepared.Add((RealPrepareEventArgs)e);
                TheAssigner().AssignById(control, new FunctionId("AdcGain2", AssignerRegularity.PerInternalIO, 36, 0));

                CardInput adc = cardDriver.Adcs.ElementAt(1);
                double offset = adc.GainOffsetParameter.FormattedValue;
                Assert.Equal(adc.GainParameter.UpperLimitDecibels + offset, prepared.Last().ScaledMax);
                Assert.Equal(adc.GainParameter.LowerLimitDecibels + offset, prepared.Last().ScaledMin);
            }
        }

        [Fact]
        public void Clearing_all_attention_LEDs_clears_the_attention_of_the_cards_ADC_inputs()
        {
            GlobalClearAllAttentionLeds.Isolated(TheAssigner(), () =>
            {
                using (var host = OnlineRack())
                {
                    var card = host.RouterCard;
                    card.AttentionClearAll.BuildNetParameter();
                    Make("ClearAttentionLedsControl", card, 37);
                    Assert.True(card.TryApplyIOSettings(0, new AdcSettings { Attention = true }));
                    Assert.True(card.TryApplyIOSettings(1, new AdcSettings { Attention = true }));
                    Assert.Equal(0x0003, host.Word(30 + 35));

                    var control = new EventAssignerControl("LocalIOGenericControlTests.ClearAll", AssignerRegularity.PerConsole, 0, 0);
                    TheAssigner().AssignById(control, GlobalClearAllAttentionLedsFunction.Instance.Id);
                    control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

                    Assert.Equal(0, host.Word(30 + 35));
                }
            });
        }
    }
}
