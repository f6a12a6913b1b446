using System.Linq;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The ROUTER console commands, registered by the engine's console bootstrap as the program's
    /// bootstrap composition collects it, typed through the console.
    /// </summary>
    [Collection("Console")]
    public class RouterConsoleTests
    {
        [Fact]
        public void RouterCommandsAnswerOnTheConsole()
        {
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);
            CmdBase oldRouter = root.RegisterProcess("ROUTER");
            RoutingFixture.Container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            try
            {
                var output = InterpTests.RunLines(i => i.CmdInterpLoop(),
                    "ROUTER.Route.MAKE NoSuchHost.Local NoSuchHost.Out",
                    "ROUTER.Streaming.SignalTypeStreamers -s");
                Assert.Contains(" Failed to resolve NoSuchHost.Local and NoSuchHost.Out for ", output);
                Assert.Contains("Installed signal streamers", output);
                Assert.Contains(typeof(RecordingStreamer).FullName, output);
            }
            finally
            {
                var router = root.RegisterProcess("ROUTER");
                if (router != null && router != oldRouter)
                {
                    root.RemoveCmd(router);
                }
            }
        }

        [Fact]
        public void UnmakeIsAbortedWhenTheConsoleInputEnds()
        {
            var type = typeof(PRIRORA.RoutingEngine.Router).Assembly.GetType("PRIRORA.RoutingEngine.RouteUnmakeCommand");
            object command = System.Activator.CreateInstance(type, RoutingFixture.Router.RoutingServer);
            MethodInfo confirm = type.GetMethod("ConfirmUnmake", BindingFlags.NonPublic | BindingFlags.Instance);
            bool confirmed = true;

            // The only line typed is empty; then the input ends.
            var run = System.Threading.Tasks.Task.Run(() => InterpTests.RunLines(
                i => confirmed = (bool)confirm.Invoke(command, new object[] { new PRIRORA.RoutingEngine.Route[0] })));

            Assert.True(run.Wait(System.TimeSpan.FromSeconds(10)), "UNMAKE kept asking after the input ended");
            Assert.False(confirmed);
            Assert.Contains(" Aborting 'unmake'.", run.Result);
        }
    }
}
