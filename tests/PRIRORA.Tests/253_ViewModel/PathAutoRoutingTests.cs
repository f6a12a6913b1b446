using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Routing;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The details window's path auto routing (PathAutoRouting): loaded, its "AutoRoutingContext" control sends the
    /// selected path with the insert input an insert sets as its routing point.
    /// </summary>
    public class PathAutoRoutingTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ContextFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public ContextFunction()
                : base("AutoRoutingContext.253", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        [Fact]
        public void TheContextSendsThePathWithTheInsertInput()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object viewerBefore = s_theViewer.GetValue(null);
            try
            {
                // A viewer of its own that maps no regularity: a path's display number is its regular.
                s_theViewer.SetValue(null, null);
                new PathNumMapViewer();
                TestAssigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var autoRouting = new PathAutoRouting();
                autoRouting.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1 });
                var function = new ContextFunction();
                assigner.AssignById(autoRouting.Context.ControlId, function.Id);

                autoRouting.Context.SetContext(new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 12), 0);
                autoRouting.Context.RoutingPoint = new IoRoutingPoint { IoStyle = IoStyle.Destination, RoutingPoint = RoutingPoint.InsertInA };

                Assert.Equal("AutoRoutingContext", autoRouting.Context.ControlId.Name);
                var sent = function.Inputs.OfType<RoutingConfigValueEventArgs>().Last();
                var subject = Assert.IsType<RoutingSubject>(Assert.Single(sent.Subjects));
                Assert.Equal(AssignerRegularity.PerChan, subject.Regularity);
                Assert.Equal(12, subject.DisplayNumber);
                Assert.Equal(RoutingPoint.InsertInA, subject.RoutingPoint);
            }
            finally
            {
                s_theViewer.SetValue(null, viewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
