using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing;
using PRIRORA.NetworkTypes;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The tablet's VCA and mute group page on functions of the local assigner: 36 VCAs a page, the
    /// second page offered once the console has more VCAs.
    /// </summary>
    public class TabletVcaMgVmTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class IntFunction : AssignerFunction
        {
            public readonly List<int> Inputs = new List<int>();

            public IntFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsInt, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(int value) => SendToDisplays(new IntValueEventArgs(value));

            protected override void Input(ValueEventArgs e)
            {
                if (e is IntValueEventArgs value)
                    Inputs.Add(value.IntValue);
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".079v." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        [Fact]
        public void The_page_button_shows_with_a_second_page_of_vcas_and_toggling_asks_for_the_other_page()
        {
            var assigner = s_assigner.Value;
            var page = new TabletVcaMgVm(Unique("Tablet"));
            page.Load();
            var maxPaths = new IntFunction(Unique("MaxPaths"));
            assigner.AssignById(page.VcasVm.VcaMaxPaths.ControlId, maxPaths.Id);
            var paging = new IntFunction(Unique("Paging"));
            assigner.AssignById(page.VcasVm.VcaPaging.ControlId, paging.Id);

            maxPaths.Show(36);
            Assert.False(page.PageButtonVisible);
            maxPaths.Show(48);
            Assert.True(page.PageButtonVisible);

            page.TogglePage();
            Assert.Equal(new[] { 37 }, paging.Inputs);
            Assert.False(page.IsOnPage2);

            paging.Show(37);
            Assert.True(page.IsOnPage2);
            page.TogglePage();
            Assert.Equal(new[] { 37, 1 }, paging.Inputs);
        }
    }
}
