using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.RoutingEngine;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.Tests.TempestDanteIODevice;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.ConsoleRouting
{
    /// <summary>
    /// The parameter control of routes as the console composes it: the ConsoleRouting bootstrap makes the
    /// routing client, which attaches the controllers at a route's DSP dest to the parameters at its source
    /// (through ConsoleIO's parameter control manager) when the source's parameters change.
    /// </summary>
    [Collection("Routing engine")]
    public class RouteParameterControlTests
    {
        [Fact]
        public void ParametersAppearingAtARoutedSourceAreAttachedToTheControllersAtItsDspDest()
        {
            var assembly = typeof(LockdownRegistry).Assembly;
            var container = new CompositionContainer(new TypeCatalog(
                assembly.GetType("PRIRORA.ConsoleRouting.ConsoleRoutingCommands"),
                assembly.GetType("PRIRORA.ConsoleRouting.ParameterControlRoutingClient")));
            var batch = new CompositionBatch();
            batch.AddExportedValue(RoutingFixture.Router);
            batch.AddExportedValue(RoutingFixture.Nodes);
            container.Compose(batch);
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();

            using (var rig = new AutomaticLocalOwnershipTests.Rig(0x3401))
            {
                rig.Channel.ClearParameters();
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(rig.Channel, rig.Controllers[0]));
                Assert.Null(rig.Provider.Gain.Parameter);

                rig.Channel.AssociateParameters(rig.Gain);
                Assert.Same(rig.Gain, rig.Provider.Gain.Parameter);
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(rig.Channel.Address, rig.Controllers[0].Address, "test");
            }
        }
    }
}
