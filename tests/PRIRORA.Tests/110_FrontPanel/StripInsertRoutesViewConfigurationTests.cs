using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.Shared.Routing
{
    /// <summary>
    /// The strip insert routes view: its routing point selections (sends and returns of the paths with inserts)
    /// cancel each other within a path type.
    /// </summary>
    public class StripInsertRoutesViewConfigurationTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static StripInsertRoutesViewConfigurationTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static EventAssignerControl Watch(Assigner assigner, int index, List<LedValueEventArgs> shown)
        {
            var control = new EventAssignerControl("StripInsertRoutesViewConfigurationTests." + index, AssignerRegularity.PerChan, 0, index);
            control.DisplayChanged += (s, e) => shown.Add(e as LedValueEventArgs);
            assigner.AssignById(control, new FunctionId("SelectInsertRouting", AssignerRegularity.PerChan, 0, index));
            return control;
        }

        [Fact]
        public void SelectingAnInsertReturnDeselectsTheSend()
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
                var configuration = new StripInsertRoutesViewConfiguration();
                configuration.BuildRoutingDisplayHelperFunctions();
                Assert.Contains(new NetworkFunctionId("SelectInsertRouting", AssignerRegularity.PerChan, 0, 4, AssignerFunctionLocation.Here),
                    configuration.RoutingPointSelectionFunctionIds);

                var sendA = new List<LedValueEventArgs>();
                var sendAControl = Watch(assigner, 1, sendA);
                var returnA = new List<LedValueEventArgs>();
                var returnAControl = Watch(assigner, 2, returnA);

                sendAControl.Send(SwitchValueEventArgs.Press);
                Assert.Equal(LedStatus.On, sendA[sendA.Count - 1].LedStatus);

                returnAControl.Send(SwitchValueEventArgs.Press);
                Assert.Equal(LedStatus.On, returnA[returnA.Count - 1].LedStatus);
                Assert.NotEqual(LedStatus.On, sendA[sendA.Count - 1].LedStatus);
            }
            finally
            {
                lock (typeof(Assigner)) s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
