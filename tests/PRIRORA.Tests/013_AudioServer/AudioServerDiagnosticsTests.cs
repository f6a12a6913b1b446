using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AudioServer;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's "Common Io and Routing Diagnostics" start step (IoAndRoutingDiagnostics):
    /// after it, the client services' commands answer when typed. The test takes away the levels and
    /// commands the step adds (PatchRouting's level too, where no other test has added it).
    /// </summary>
    [Collection("Console")]
    public class AudioServerDiagnosticsTests
    {
        private static Dictionary<string, CmdBase> Commands(CmdLevel level)
        {
            return (Dictionary<string, CmdBase>)typeof(CmdLevel).GetField("categoryEnabled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
        }

        [Fact]
        public void AfterTheStepTheSuppressCollapsingFlagIsShownWhenTyped()
        {
            var interp = Singleton<Interp>.Instance;
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(interp);
            var patchRouting = (CmdLevel)typeof(PRIRORA.PatchRouting.Diagnostics.Init).GetField("s_cmdLevel", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            CmdBase oldRouter = root.RegisterProcess("Router");
            CmdBase oldPatchRouting = root.RegisterProcess("PatchRouting");
            var oldPatchRoutingCommands = Commands(patchRouting).Keys.ToList();
            var router = oldRouter as CmdLevel;
            var oldRouterCommands = router == null ? null : Commands(router).Keys.ToList();
            var clientServices = router == null ? null : router.RegisterProcess("ClientServices") as CmdLevel;
            var oldClientServicesCommands = clientServices == null ? null : Commands(clientServices).Keys.ToList();
            try
            {
                IoAndRoutingDiagnostics.Initialise();
                var output = InterpTests.RunLines(i => i.CmdInterpLoop(), "Router.ClientServices.SuppressCollapsing.Show");
                Assert.Contains("SuppressCollapsing value: ", output);
            }
            finally
            {
                if (oldRouter == null)
                {
                    root.RemoveCmd(root.RegisterProcess("Router"));
                }
                else
                {
                    foreach (var added in Commands(router).Keys.Except(oldRouterCommands).ToList()) Commands(router).Remove(added);
                    if (oldClientServicesCommands != null)
                        foreach (var added in Commands(clientServices).Keys.Except(oldClientServicesCommands).ToList()) Commands(clientServices).Remove(added);
                }
                if (oldPatchRouting == null)
                {
                    root.RemoveCmd(patchRouting);
                    foreach (var added in Commands(patchRouting).Keys.Except(oldPatchRoutingCommands).ToList()) Commands(patchRouting).Remove(added);
                }
            }
        }
    }
}
