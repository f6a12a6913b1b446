using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>The fine value of a fine-adjustable real control, set from its coarse value's prepare.</summary>
    public class FineAdjustableRealTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void TheFineValueSpansItsFractionOfTheCoarseTravelEitherSideOfZero()
        {
            Assert.NotNull(s_assigner.Value);
            var data = new FineAdjustableRealAssignerControlData(0.05);
            data.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "Fine.246f." + Guid.NewGuid() + "." }, "Delay");

            data.RealValueViewModel.EventAssignerControl.Prepare(new RealPrepareEventArgs
            {
                TravelMin = 0, ScaledMin = 0, TravelMax = 200, ScaledMax = 200, TravelMultiplier = 1,
                DisplayAs = DisplayAs.DisplayAsDelay, InputValid = InputValidity.InputValid
            });

            Assert.Equal(-10.0, data.FineValue.Minimum, 6);
            Assert.Equal(10.0, data.FineValue.Maximum, 6);
            Assert.True(data.BoolInputValidity);
        }
    }
}
