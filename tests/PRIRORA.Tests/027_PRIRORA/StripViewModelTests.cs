using System.Reflection;
using ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ChannelView.ViewModels.Live
{
    /// <summary>
    /// A channel strip's sections (027's SectionAvailabilitiesViewModel and PanelVisibilitiesViewModel,
    /// which 027's StripViewModel loads at "AssignedRegularityRegular" in its channel's scope; the strip
    /// itself makes 253's StripRouting, which needs WPF at run time): the sections follow the regularity
    /// of the path the function shows (244's PathRegularityConfig), and a panel shows only while its
    /// button is on and its section is there.
    /// </summary>
    public class StripViewModelTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static StripViewModelTests()
        {
            // The sections' regularity sets are read from the settings file in the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void AStripsSectionsAndPanelsFollowTheRegularityOfItsPath()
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
                var sections = new SectionAvailabilitiesViewModel();
                var panels = new PanelVisibilitiesViewModel(sections);
                var stripScope = new AssignerScope { Regularity = AssignerRegularity.PerChan, Regular = 5 };
                stripScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string> { { sections, "AssignedRegularityRegular" } });
                panels.LoadInScope(stripScope);
                int changes = 0;
                sections.AvailabilitiesChanged += (sender, e) => changes++;

                var path = new RegularityRegularDisplayFunction("AssignedPath.027", AssignerRegularity.PerAux, 3, 0);
                assigner.AssignById(sections.ControlId, path.Id);
                path.SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.PerAux, 3));

                Assert.True(sections.AssignedToActivePath);
                Assert.Equal(1, changes);
                Assert.True(sections.EqAvailable);
                Assert.True(sections.StemAvailable);
                Assert.False(sections.AuxAvailable);
                panels.UpdateEqContextVisibleState(true);
                panels.UpdateAuxRoutingContextDisplayState(true);
                Assert.True(panels.EqContextDisplayVisible);
                Assert.False(panels.RoutingContextDisplayVisible);
                panels.UpdateStemRoutingContextDisplayState(true);
                Assert.True(panels.RoutingContextDisplayVisible);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
