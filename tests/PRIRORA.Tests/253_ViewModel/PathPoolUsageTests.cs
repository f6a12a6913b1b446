using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The console configuration's DSP path pool: its usage follows the counts the audio server
    /// shows on the pool's controls.
    /// </summary>
    public class PathPoolUsageTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static PathPoolUsageTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void APoolsUsageFollowsTheCountsOnItsControls()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var backing = new BackingDataPathPoolViewModel(ConsoleConfigurationUtils.PathPoolName.Full, new[] { PathTypeName.Channel });
                backing.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole });
                var pool = new PathPoolViewModel(backing);
                var max = new ReadonlyIntAssignerFunction("FullDspMaxPaths", AssignerRegularity.PerConsole, 0, 0, 0);
                var inUse = new ReadonlyIntAssignerFunction("FullInUseNumPaths", AssignerRegularity.PerConsole, 0, 0, 0);
                assigner.AssignById(backing.MaxAvailableDspPaths.ControlId, max.Id);
                assigner.AssignById(backing.NumOfEngagedInUsePaths.ControlId, inUse.Id);

                max.SendValue(200);
                inUse.SendValue(50);

                Assert.Equal(ConsoleConfigurationUtils.PathPoolName.Full, pool.Name);
                Assert.Equal(200, pool.PathsUsageStatisticsViewModel.MaxAvailableDspPaths);
                Assert.Equal(50, pool.PathsUsageStatisticsViewModel.NumOfEngagedInUsePaths);
                Assert.Equal(25d, pool.PathsUsageStatisticsViewModel.UsageLevelPercentageValue);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void AProcessingTypesUsageStopsAtItsMaximum()
        {
            var usage = new UsageStatisticsViewModel(ProcessingTypeName.Full);
            usage.MaxAvailableDspPaths = 48;

            usage.NumOfEngagedInUsePaths = 60;

            Assert.Equal(48, usage.NumOfEngagedInUsePaths);
            Assert.Equal(100d, usage.UsageLevelPercentageValue);
        }
    }
}
