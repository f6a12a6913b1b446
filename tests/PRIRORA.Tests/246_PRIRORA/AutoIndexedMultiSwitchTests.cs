using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.MainMenu.Data.DetailsWindow.Channel.EQFilters;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFrameworkAssigner
{
    /// <summary>
    /// 246's auto-indexed multi-switch as 253's band filter type loads it: the band's label by
    /// name, then one switch per filter type under one name, indexed from 1.
    /// </summary>
    public class AutoIndexedMultiSwitchTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        public AutoIndexedMultiSwitchTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        [Fact]
        public void ABandsFilterTypeSwitchesShareOneNameAndAreIndexedFromOne()
        {
            var band = new BandFilterTypeViewModel();

            band.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerChan, Regular = 2, Index = 9, NamePrefix = "AutoIndexed.Band2." });

            var ids = band.FilterTypes.Switches.Select(s => s.ControlId).ToArray();
            Assert.Equal(new[] { 1, 2, 3 }, ids.Select(id => id.Index).ToArray());
            Assert.All(ids, id => Assert.Equal("AutoIndexed.Band2.Switch", id.Name));
            Assert.All(ids, id => Assert.Equal(2, id.Regular));
            Assert.Equal(9, band.Label.ControlId.Index);
            Assert.Equal("AutoIndexed.Band2.Label", band.Label.ControlId.Name);
        }
    }
}
