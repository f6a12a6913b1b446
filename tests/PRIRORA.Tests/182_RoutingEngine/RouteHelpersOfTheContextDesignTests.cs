using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The route state changer (a route and its routing context) and the route ends by I/O style,
    /// on a route made through the routing server; the route is dropped again at the end.
    /// </summary>
    [Collection("Routing engine")]
    public class RouteHelpersOfTheContextDesignTests
    {
        private static readonly Assembly Engine = typeof(PRIRORA.RoutingEngine.Router).Assembly;

        [Fact]
        public void RouteStateChangerDescribesItsRouteInDetailUntilDisposed()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Talkback, Stage));
            var route = Find(Talkback, Stage);
            try
            {
                var changer = (IDisposable)Activator.CreateInstance(Engine.GetType("PRIRORA.RoutingEngine.RouteStateChanger"), route, RoutingFixture.Router);

                Assert.Equal(route.ToDecoratedString(DecoratedStringFlags.Detail), changer.ToString());
                changer.Dispose();
                Assert.Throws<ObjectDisposedException>(() => changer.ToString());
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route });
            }
        }

        [Fact]
        public void RouteEndsAreFoundByIoStyle()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Talkback, Stage));
            var route = Find(Talkback, Stage);
            try
            {
                var ends = Engine.GetType("PRIRORA.RoutingEngine.MethodDictionaryPaneSite");
                object OtherEnd(IoStyle style) => ends.GetMethod("LoadMenuItem").Invoke(null, new object[] { route, style });
                bool Touches(Address address) => (bool)ends.GetMethod("RebuildNode").Invoke(null, new object[] { route, address });

                Assert.Equal(route.Destination.Address, OtherEnd(IoStyle.Source));
                Assert.Equal(route.Source.Address, OtherEnd(IoStyle.Destination));
                Assert.Equal(Address.FullyMasked, OtherEnd(IoStyle.None));
                Assert.True(Touches(Talkback.Address));
                Assert.True(Touches(Stage.Address));
                Assert.False(Touches(Speaker.Address));
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route });
            }
        }

        [Fact]
        public void TheRouteTableShowsAnEveningCreationTimeOnATwentyFourHourClock()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Talkback, Stage));
            var route = Find(Talkback, Stage);
            try
            {
                var copy = (Route)route.DeepClone();
                var evening = new DateTime(2024, 1, 2, 21, 30, 0);
                typeof(Route).GetProperty("Timestamp").SetValue(copy, evening);
                var printer = Activator.CreateInstance(Engine.GetType("PRIRORA.RoutingEngine.CommandManagerSymbolSite"), true);
                var table = ((Tabulator<Route>)printer.GetType().GetField("tabulator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printer)).Tabulate(new[] { copy });

                Assert.Contains(evening.ToString("HH:mm:ss.fff"), table);
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route });
            }
        }

        [Fact]
        public void CandidateRoutesTakenBeforeTheGeneratorIsDisposedYieldNothingAfterwards()
        {
            var specifier = new AddressedRoutesSpecifier(Talkback.Address, Stage.Address)
            {
                ClientId = NetManager.Instance.LocalId,
                Behaviour = new RoutingBehaviour(FailurePolicy.Abort, ReplaceMode.None, true),
            };
            var generator = Activator.CreateInstance(Engine.GetType("PRIRORA.RoutingEngine.VectorDesignerDriveConverter"), RoutingFixture.Router, specifier);
            var candidates = (IEnumerable<Tuple<Result, Route>>)generator.GetType().GetProperty("SortComponentAndAddCommand").GetValue(generator);
            ((IDisposable)generator).Dispose();

            Assert.Empty(candidates);
        }
    }
}
