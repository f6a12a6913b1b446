using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.ClientServices.Diagnostics;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The client services' SuppressCollapsing commands, registered as the audio server's I/O and
    /// routing diagnostics register them: typing SET true keeps the group results that the routing
    /// query builds from collapsing, SET false lets them collapse again.
    /// </summary>
    [Collection("Console")]
    public class SuppressCollapsingCommandTests
    {
        private static string Type(params string[] lines)
        {
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel("Router", null).FindOrAddLevel("ClientServices", "RoutingEngine ClientServices related commands");
            CmdLevel suppressCollapsingLevel = level.FindOrAddLevel("SuppressCollapsing", "Control whether we ignore setting RoutingQueryResult.IsCollapsable flag.");
            if (suppressCollapsingLevel.RegisterProcess("SET") == null)
            {
                suppressCollapsingLevel.AddCmd(new ShowSuppressCollapsingCommand("Show", "Show the current state of the SuppressCollapsing flag.").Cmd);
                suppressCollapsingLevel.AddCmd(new SetSuppressCollapsingCommand("SET", "Set the state of the SuppressCollapsing flag, usage: Set true|false (t|f).").Cmd);
            }
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }

        private static RoutingQueryResult Group()
        {
            return ManualRoutablesQuery.BuildQueryResultFromDomainGroup(new DomainGroup("Rack", new Domain[0]), new List<RoutingQueryResult>());
        }

        [Fact]
        public void SetTrueKeepsGroupResultsFromCollapsingAndSetFalseLetsThemCollapse()
        {
            try
            {
                var output = Type("Router.ClientServices.SuppressCollapsing.SET t", "Router.ClientServices.SuppressCollapsing.Show");
                Assert.Contains("SuppressCollapsing value: True", output);
                Assert.False(Group().IsCollapsible);
            }
            finally
            {
                Type("Router.ClientServices.SuppressCollapsing.SET f");
            }
            Assert.True(Group().IsCollapsible);
        }
    }
}
