using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerSnapshots
{
    /// <summary>
    /// The global filter display (068): a surface's store or recall edit of one regularity's section
    /// reaches the global filter it was given.
    /// </summary>
    public class GlobalFilterDisplayTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo Input = typeof(AssignerFunction).GetMethod("Input", BindingFlags.NonPublic | BindingFlags.Instance);

        static GlobalFilterDisplayTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void AStoreOrRecallEditReachesTheGlobalFilter()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                var filter = new GlobalFilter();
                var display = new GlobalFilterDisplayAssignerFunction("Global Filter Display Test", new SeverityTraceSource("GlobalFilterDisplayTests"));
                display.SetFilterToUpdate(filter);

                Input.Invoke(display, new object[] { new SetGlobalStoreValueEventArgs(AssignerRegularity.PerAux, AutoSection.Fader, false) });
                Input.Invoke(display, new object[] { new SetGlobalRecallValueEventArgs(AssignerRegularity.PerChan, AutoSection.Fader, false) });

                Assert.False(filter.Store(1, AssignerRegularity.PerAux, AutoSection.Fader));
                Assert.True(filter.Recall(1, AssignerRegularity.PerAux, AutoSection.Fader));
                Assert.False(filter.Recall(1, AssignerRegularity.PerChan, AutoSection.Fader));
                Assert.True(filter.Store(1, AssignerRegularity.PerChan, AutoSection.Fader));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
