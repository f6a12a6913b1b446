using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SmallScreenShared
{
    /// <summary>
    /// The small screen's shared view models built in an assigner scope, their controls assigned to
    /// functions that record what they are sent and light their LEDs as the test tells them.
    /// </summary>
    public class SmallScreenSharedTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class FilterFunction : AssignerFunction
        {
            public int Presses;

            public FilterFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Light(bool on) => SendToDisplays(on ? LedValueEventArgs.On : LedValueEventArgs.Off);

            public readonly List<int> Ints = new List<int>();

            public void SendText(string text) => SendToDisplays(new TextValueEventArgs(text));

            protected override void Input(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs sw && sw.SwitchValue == SwitchEventType.Press)
                    Presses++;
                if (e is IntValueEventArgs value)
                    Ints.Add(value.IntValue);
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".202." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix) => new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };

        [Fact]
        public void A_bands_filter_button_steps_from_the_lit_filter_type_to_the_next_and_from_none_to_the_first()
        {
            var assigner = s_assigner.Value;
            var labels = new BandParameterValueLabelsVm();
            labels.LoadInScope(Scope(Unique("Eq")));

            // Band 2's three filter types sit at 3, 4 and 5.
            var functions = Enumerable.Range(3, 3).Select(i =>
            {
                var function = new FilterFunction(Unique("Filter" + i));
                assigner.AssignById(labels.FilterSwitch[i].ControlId, function.Id);
                return function;
            }).ToArray();
            Assert.EndsWith("B2Const", labels.FilterSwitch[3].ControlId.Name);

            labels.SendFilterButtonPressFor(3);
            Assert.Equal(new[] { 1, 0, 0 }, functions.Select(f => f.Presses));

            functions[0].Light(true);
            labels.SendFilterButtonPressFor(3);
            Assert.Equal(new[] { 1, 1, 0 }, functions.Select(f => f.Presses));

            functions[0].Light(false);
            functions[1].Light(true);
            labels.SendFilterButtonPressFor(3);
            Assert.Equal(new[] { 1, 1, 1 }, functions.Select(f => f.Presses));

            // The last type lit: the band goes back to its first.
            functions[1].Light(false);
            functions[2].Light(true);
            labels.SendFilterButtonPressFor(3);
            Assert.Equal(new[] { 2, 1, 1 }, functions.Select(f => f.Presses));
        }
    

        [Fact]
        public void The_vca_and_mute_group_panel_loads_its_numbered_lines_and_paging_under_its_prefix_in_its_regularity()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("Panel");
            var panel = new VcaMgVm(AssignerRegularity.PerLayer, 8) { OptionalInstancePrefix = prefix };
            panel.Load();
            var fifth = panel.Vcas[4];
            var name = new FilterFunction(Unique("Name"));
            assigner.AssignById(fifth.Name.ControlId, name.Id);
            var paging = new FilterFunction(Unique("Paging"));
            assigner.AssignById(panel.VcasPaging.ControlId, paging.Id);

            name.SendText("Drums");
            panel.VcasPaging.RequestSetValue(2);

            Assert.Equal(8, panel.Vcas.Count);
            Assert.Equal(Enumerable.Range(1, 8), panel.MuteGroups.Select(group => group.Select.ControlId.Index));
            Assert.Equal(prefix + "SsVcaMg.VCADetails.Name", fifth.Name.ControlId.Name);
            Assert.Equal(5, fifth.Name.ControlId.Index);
            Assert.Equal(AssignerRegularity.PerLayer, fifth.Name.ControlId.Regularity);
            Assert.Equal(1, fifth.Name.ControlId.Regular);
            Assert.Equal(prefix + "SsVcaMg.MGDetails.ButtonLabel", panel.MuteGroups[7].Label.ControlId.Name);
            Assert.Equal(prefix + "SsVcaMg.VCADetails.Paging", panel.VcasPaging.ControlId.Name);
            Assert.Equal(prefix + "SsVcaMg.MGDetails.Paging", panel.MuteGroupsPaging.ControlId.Name);
            Assert.Equal("Drums", fifth.Name.Value);
            Assert.Equal(2, paging.Ints.Single());
        }
    }
}
