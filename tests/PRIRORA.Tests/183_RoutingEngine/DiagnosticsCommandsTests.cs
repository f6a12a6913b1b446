using System;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.ClientServices.Diagnostics;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The client services' diagnostics commands, registered on the levels where the audio server's
    /// I/O and routing diagnostics register them, typed through the console.
    /// </summary>
    [Collection("Console")]
    public class DiagnosticsCommandsTests
    {
        /// <summary>
        /// Registers the commands as the audio server does, runs the lines, then takes away the levels
        /// and commands it added.
        /// </summary>
        private static string Type(params string[] lines)
        {
            var interp = Singleton<Interp>.Instance;
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(interp);
            CmdBase oldRouter = root.RegisterProcess("Router");
            CmdLevel router = root.FindOrAddLevel("Router", null);
            CmdBase oldClientServices = router.RegisterProcess("ClientServices");
            CmdLevel level = router.FindOrAddLevel("ClientServices", "RoutingEngine ClientServices related commands");
            var sessions = new ShowRoutingSessionsCommand("ShowRoutingSessions", "Shows active routing session IDs").Cmd;
            level.AddCmd(sessions);
            CmdLevel queryResultFilters = level.FindOrAddLevel("RoutingQueryResult", "Commands related to tracing RoutingQueryResult property values changing.");
            queryResultFilters.AddCmd(new ShowRoutingQueryResultTraceFiltersCommand("Show", "Show the current state of the RoutingQueryResult trace filters.").Cmd);
            queryResultFilters.AddCmd(new AddRoutingQueryResultTraceFilterAddressCommand("AddAddress", "Add an address to filter RoutingQueryResult debug trace messages by.").Cmd);
            queryResultFilters.AddCmd(new AddRoutingQueryResultTraceFilterPropertyCommand("AddProperty", "Add a property to filter RoutingQueryResult debug trace messages by.").Cmd);
            queryResultFilters.AddCmd(new ClearRoutingQueryResultTraceFiltersCommand("ClearFilters", "Clears both address and property filters for debug tracing RoutingQueryResults.").Cmd);
            try
            {
                return InterpTests.RunLines(i => i.CmdInterpLoop(), lines);
            }
            finally
            {
                if (oldRouter == null)
                {
                    root.RemoveCmd(router);
                }
                else if (oldClientServices == null)
                {
                    router.RemoveCmd(level);
                }
                else
                {
                    level.RemoveCmd(sessions);
                    level.RemoveCmd(queryResultFilters);
                }
            }
        }

        [Fact]
        public void AddedTraceFiltersShowUntilTheyAreCleared()
        {
            var address = new Address(new HostID(0x1832), 1, 1, IoStyle.Destination, 2, 1).ToString();
            try
            {
                var output = Type("Router.ClientServices.RoutingQueryResult.AddAddress " + address,
                                  "Router.ClientServices.RoutingQueryResult.AddProperty SubjectIsRouted",
                                  "Router.ClientServices.RoutingQueryResult.Show");
                Assert.Contains("Filter by addresses: " + address + "\n", output.Replace("\r", ""));
                Assert.Contains("Filter by properties: SubjectIsRouted", output);
                Assert.Equal(RoutingQueryResult.DebugProperties.SubjectIsRouted, RoutingQueryResult.DebugPropertyFlags);

                output = Type("Router.ClientServices.RoutingQueryResult.ClearFilters", "Router.ClientServices.RoutingQueryResult.Show");
                Assert.Contains("Filter by addresses: None\n", output.Replace("\r", ""));
                Assert.Contains("Filter by properties: None", output);
            }
            finally
            {
                lock (RoutingQueryResult.FilterDataLock)
                {
                    RoutingQueryResult.AddressesToTrace.Clear();
                    RoutingQueryResult.DebugPropertyFlags = RoutingQueryResult.DebugProperties.None;
                }
            }
        }

        [Fact]
        public void ShowRoutingSessionsListsARunningRoutingQuerySessionUntilItStops()
        {
            var rack = RoutingQueryServiceTests.s_rack.Value;
            string running = null;
            var subjects = "Subjects: " + RoutingQueryServiceTests.Session(rack.Input, IoStyle.Source);
            RoutingQueryServiceTests.WithSession<RoutingQueryService, IRoutingQueryService>((client, callback) =>
            {
                Assert.True(client.StartSession(RoutingQueryServiceTests.Session(rack.Input, IoStyle.Source)));
                Assert.True(callback.Results.TryTake(out _, TimeSpan.FromSeconds(30)));
                running = Type("Router.ClientServices.ShowRoutingSessions");
            });
            Assert.Contains("[ManualRoutingQuerySessions]", running);
            Assert.Contains(subjects, running.Substring(0, running.IndexOf("[RoutesQuerySessions]")));
            Assert.DoesNotContain(subjects, Type("Router.ClientServices.ShowRoutingSessions"));
        }
    }
}
