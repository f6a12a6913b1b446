using System.Linq;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    public class QueryCrossPointsTests
    {
        private static FunctionId CrosspointFrom(AssignerRegularity side, AssignerRegularity other, int row, int column)
        {
            QueryCrossPoint crosspoint = QueryCrossPoints.Crosspoints(side).First(c => c.RegularityOut == other);
            return crosspoint.Function(row, column);
        }

        [Fact]
        public void ACrosspointLookedUpFromEitherSideGivesTheSameRouteFunction()
        {
            // This version is of the live family: its table has the dry paths.
            FunctionId fromChannel = CrosspointFrom(AssignerRegularity.PerChan, AssignerRegularity.PerDryAux, 2, 7);
            FunctionId fromAux = CrosspointFrom(AssignerRegularity.PerDryAux, AssignerRegularity.PerChan, 7, 2);

            Assert.Equal(new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerChan, 2, 7, AssignerFunctionLocation.Here), fromChannel);
            Assert.Equal(fromChannel, fromAux);
            // Kinds with no table answer null; the track buses have none in the live family.
            Assert.Null(QueryCrossPoints.Crosspoints(AssignerRegularity.PerTrackBus));
        }

        [Fact]
        public void PathsSortByKindThenNumber()
        {
            Assert.True(QueryCrossPoints.Order(AssignerRegularity.PerChan, 900) < QueryCrossPoints.Order(AssignerRegularity.PerDryChan, 0));
            Assert.True(QueryCrossPoints.Order(AssignerRegularity.PerStem, 5) < QueryCrossPoints.Order(AssignerRegularity.PerAux, 0));
            Assert.True(QueryCrossPoints.Order(AssignerRegularity.PerVca, 3) < QueryCrossPoints.Order(AssignerRegularity.PerDryVca, 1));
            // Kinds that are not listed come after every listed kind.
            Assert.True(QueryCrossPoints.Order(AssignerRegularity.PerDryVca, 1000) < QueryCrossPoints.Order(AssignerRegularity.PerMatrix, 0));
        }
    }
}
