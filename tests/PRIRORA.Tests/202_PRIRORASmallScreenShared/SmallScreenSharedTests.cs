using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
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

            protected override void Input(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs sw && sw.SwitchValue == SwitchEventType.Press)
                    Presses++;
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
    }
}
