using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>
    /// A path's feed point list (RouteFeedListViewModel, built as the details window's "FeedPoints"): it shows the
    /// feed points its function offers and the one it shows, and sends back only an offered one.
    /// </summary>
    public class RouteFeedListTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class FeedFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public FeedFunction()
                : base("FeedPoints.246", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString)
            {
            }

            protected override void CollatePrepareData()
            {
                if (!(PrepareData is BusFeedPrepareEventArgs))
                    PrepareData = new BusFeedPrepareEventArgs { AvailableFeedPoints = new List<BusFeedPoint> { BusFeedPoint.PostTrim, BusFeedPoint.PreFader, BusFeedPoint.PostFader } };
                base.CollatePrepareData();
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        [Fact]
        public void TheFeedListShowsTheOfferedPointsAndSendsOnlyAnOfferedOne()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                TestAssigner assigner;
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var feedPoints = new RouteFeedListViewModel();
                feedPoints.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1 }, "FeedPoints");
                var function = new FeedFunction();
                assigner.AssignById(feedPoints.ControlId, function.Id);

                function.SendToDisplays(new BusFeedValueEventArgs(BusFeedPoint.PreFader));
                feedPoints.Send(BusFeedPoint.PostFader);
                feedPoints.Send(BusFeedPoint.PostInsertA);

                Assert.Equal(new List<BusFeedPoint> { BusFeedPoint.PostTrim, BusFeedPoint.PreFader, BusFeedPoint.PostFader }, feedPoints.RouteFeedListDisplayList);
                Assert.Equal(BusFeedPoint.PreFader, feedPoints.RouteFeedPoint);
                Assert.Equal(BusFeedPoint.PreFader.ToDescription(), feedPoints.RouteFeedPointText);
                Assert.Equal(new List<BusFeedPoint> { BusFeedPoint.PostFader }, function.Inputs.OfType<BusFeedValueEventArgs>().Select(e => e.BusFeedValue).ToList());
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
