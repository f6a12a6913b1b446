using System.Collections.Generic;
using System.Reflection;
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ChannelView.ViewModels.Live
{
    /// <summary>
    /// The channel details' selected path (027's SelectedPathViewModel with 253's MasterSelectedPathViewModel):
    /// loaded, its "BaySelectedPath.MasterSelectedPath" control follows the path its function shows.
    /// </summary>
    public class SelectedPathTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class PathFunction : AssignerFunction
        {
            public PathFunction()
                : base("MasterSelectedPath.027", AssignerRegularity.PerBay, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void TheSelectedPathFollowsThePathItsFunctionShows()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                TestAssigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var selectedPath = new SelectedPathViewModel();
                selectedPath.Load();
                var function = new PathFunction();
                assigner.AssignById(selectedPath.SelectedPath.ControlId, function.Id);
                var changes = new List<RegularityRegularValueEventArgs>();
                selectedPath.SelectedPath.SelectedPathChanged += (sender, e) => changes.Add(selectedPath.SelectedPath.SelectedPath);

                function.SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 12));
                function.SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 12));
                function.SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.PerAux, 3));

                Assert.Equal("BaySelectedPath.MasterSelectedPath", selectedPath.SelectedPath.ControlId.Name);
                Assert.Equal(2, changes.Count);
                Assert.Equal(AssignerRegularity.PerChan, changes[0].Regularity);
                Assert.Equal(12, changes[0].Regular);
                Assert.Equal(AssignerRegularity.PerAux, selectedPath.SelectedPath.SelectedPath.Regularity);
                Assert.Equal(3, selectedPath.SelectedPath.SelectedPath.Regular);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
