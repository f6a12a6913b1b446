using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    public class QueryBlockTests : IDisposable
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        public QueryBlockTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            // The program makes the path number map viewer at its start; the audio server publishes the channels' map.
            m_maps = new PathNumMapFixture(AssignerRegularity.PerChan);
        }

        private readonly PathNumMapFixture m_maps;

        public void Dispose() => m_maps.Dispose();

        [Fact]
        public void AQueryIsAnsweredWithThePathsItsCrosspointsShowRoutedAndEndsWithNoResult()
        {
            // The crosspoint route switches of master 3, as the server publishes them; channel 5 is routed in.
            var queried = new RegularAndRegularity(AssignerRegularity.PerMaster, 3);
            QueryStateFunction routedIn = null;
            foreach (QueryCrossPoint crosspoint in QueryCrossPoints.Crosspoints(queried.Regularity))
            {
                for (int regularOut = crosspoint.RegularityOut.Min(); regularOut <= crosspoint.RegularityOut.Max(); regularOut++)
                {
                    FunctionId id = crosspoint.Function(queried.Regular, regularOut);
                    var routeSwitch = new QueryStateFunction(id.Name, id.Regularity, id.Regular, id.Index);
                    if (crosspoint.RegularityOut == AssignerRegularity.PerChan && regularOut == 5)
                        routedIn = routeSwitch;
                }
            }
            routedIn.SetValue(BoolValueEventArgs.True);

            // The query manager queries through its block and is told each result.
            QueryResult result = null;
            var block = new QueryBlock();
            block.Query(queried, r => result = r);

            Assert.NotNull(result);
            Assert.Equal(queried, result.QueriedPath);
            Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerChan, 5), Assert.Single(result.RoutedPathsIn).Value);
            Assert.Empty(result.RoutedPathsOut);

            block.UnQuery();
            Assert.Null(result);
        }

        [Fact]
        public void TwoRoutedPathsThatComeToShareADisplayNumberKeepTheFirstOnARefresh()
        {
            // Channels 5 and 6 are routed into master 3.
            var queried = new RegularAndRegularity(AssignerRegularity.PerMaster, 3);
            foreach (QueryCrossPoint crosspoint in QueryCrossPoints.Crosspoints(queried.Regularity))
            {
                for (int regularOut = crosspoint.RegularityOut.Min(); regularOut <= crosspoint.RegularityOut.Max(); regularOut++)
                {
                    FunctionId id = crosspoint.Function(queried.Regular, regularOut);
                    var routeSwitch = new QueryStateFunction(id.Name, id.Regularity, id.Regular, id.Index);
                    if (crosspoint.RegularityOut == AssignerRegularity.PerChan && (regularOut == 5 || regularOut == 6))
                        routeSwitch.SetValue(BoolValueEventArgs.True);
                }
            }
            QueryResult result = null;
            var block = new QueryBlock();
            block.Query(queried, r => result = r);
            Assert.Equal(2, result.RoutedPathsIn.Count);

            // The audio server publishes a new channel map in which channel 6 shows channel 5's number.
            var map = PathNumMapViewer.TheViewer.GetDisplayNumbers(AssignerRegularity.PerChan).ToList();
            map[6] = map[5];
            PathNumMapViewer.TheViewer.GetMapViewerControl(AssignerRegularity.PerChan).Display(new PathDisplayNumMapValueEventArgs(map));
            block.RefreshRoutes();

            Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerChan, 5), Assert.Single(result.RoutedPathsIn).Value);
        }
    }
}
