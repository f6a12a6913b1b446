using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Reflection;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.ViewModel.Formats;
using PRIRORA.ViewModel.Routing;
using PRIRORA.ViewModel.Versioning;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's version list control (the versions the terminal reports), the format list control
    /// and the routing screen's context control, each through its assigned function on the local
    /// assigner.
    /// </summary>
    public class VersionAndFormatListTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The audio server's display number map function of one regularity.</summary>
        private sealed class MapFunction : AssignerFunction
        {
            public MapFunction(AssignerRegularity regularity, List<int> map)
                : base(new NetworkFunctionId(regularity + "PathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer),
                       DisplayAs.DisplayAsPathDisplayNumMap, new PathDisplayNumMapValueEventArgs(map))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private sealed class ListFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public ListFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public VersionAndFormatListTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253vf." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static ListFunction Build(AssignerControlViewModel viewModel, string controlName)
        {
            viewModel.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Lists") }, controlName);
            var function = new ListFunction(Unique("ListFunction"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void ReceivedVersionsAreHeldAndToldAndOtherValuesAreRejected()
        {
            var list = new VersionListAssignerControlViewModel();
            Build(list, "VersionList");
            var changed = new List<string>();
            var received = new List<VersionListValueEventArgs>();
            list.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            list.ReceivedVersions += (sender, e) => received.Add(e);
            var engine = new VersionData("Engine", "2.1", "2.2", "Old", true);
            var reply = new VersionListValueEventArgs(engine);

            list.EventAssignerControl.Display(reply);

            Assert.Same(engine, list.Versions.Single());
            Assert.Equal(new[] { "Versions" }, changed.ToArray());
            Assert.Same(reply, received.Single());
            Assert.Throws<System.ArgumentException>(() => list.EventAssignerControl.Display(new TextValueEventArgs("x")));
        }

        [Fact]
        public void AFormatListShowsItsFormatsAndTheirIds()
        {
            var list = new FormatListViewModel();
            Build(list, "FormatList");
            var stereo = new FormatInfo("Stereo", "St", new FormatId("Stereo", 2));
            var mono = new FormatInfo("Mono", "M", new FormatId("Mono", 1));

            list.EventAssignerControl.Display(new FormatInfoListValueEventArgs(new List<FormatInfo> { stereo, mono }));

            Assert.Equal(new[] { stereo, mono }, list.FormatListDisplayList.ToArray());
            Assert.Equal(new[] { stereo.FormatId, mono.FormatId }, list.FormatIdListDisplayList.ToArray());
        }

        [Fact]
        public void TheRoutingContextSendsTheSelectedSubjectOnlyOnceItsRoutingPointIsValid()
        {
            // A viewer of this test's own, its maps (channel regular r shown as r + 1) on an assigner of their own; both put back after.
            FieldInfo theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
            object old = theViewer.GetValue(null);
            object oldAssigner = theAssigner.GetValue(null);
            theViewer.SetValue(null, null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    theAssigner.SetValue(null, null);
                    new TestAssigner();
                    new MapFunction(AssignerRegularity.PerChan, Enumerable.Range(1, 4).ToList());
                    new PathNumMapViewer();
                    theAssigner.SetValue(null, oldAssigner);
                }
                var context = new RoutingContextAssignerControlViewModel();
                var function = Build(context, "RoutingContext");

                context.SetContext(new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 3), 0);
                Assert.Same(RoutingConfigValueEventArgs.Default, function.Inputs.Last());

                context.RoutingPoint = new IoRoutingPoint { RoutingPoint = RoutingPoint.Source, IoStyle = IoStyle.Source };
                var subject = (RoutingSubject)((RoutingConfigValueEventArgs)function.Inputs.Last()).Subjects.Single();
                Assert.Equal(AssignerRegularity.PerChan, subject.Regularity);
                Assert.Equal(4, subject.DisplayNumber);
            }
            finally
            {
                theViewer.SetValue(null, old);
                lock (typeof(TheAssigner))
                    theAssigner.SetValue(null, oldAssigner);
            }
        }
    }
}
