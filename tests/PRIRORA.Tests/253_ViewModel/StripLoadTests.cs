using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's strip (issue 79 step 2): its polarity/delay context builds its button under the
    /// strip's prefix and loads the box beside it. (The strip itself holds real values, which need
    /// WPF at run time, and is not run.)
    /// </summary>
    public class StripLoadTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        public StripLoadTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        [Fact]
        public void AStripsPolarityDelayContextBuildsItsButtonUnderTheStripsPrefix()
        {
            var context = new AllPassContextViewModel { Prefix = "Strip" };

            context.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerStrip, Regular = 97, NamePrefix = "StripLoad253." });

            Assert.Equal("StripLoad253.StripPolarityDelayButton.PolarityDelayButton", context.AllPassButton.ControlId.Name);
            Assert.Equal(97, context.AllPassButton.ControlId.Regular);
        }
    }
}
