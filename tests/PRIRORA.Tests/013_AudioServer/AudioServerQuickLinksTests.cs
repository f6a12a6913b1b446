using System;
using System.Reflection;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's "Quick Links" start step (the scrambled ConditionStream, with a link per surface): its
    /// LINK commands act on the link ORIGIN chose. The test takes away the LINK level the step adds.
    /// </summary>
    [Collection("Console")]
    public class AudioServerQuickLinksTests
    {
        [Fact]
        public void TheChosenSurfacesLinkIsSuspendedAndShownEmpty()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);
            Assert.Null(root.RegisterProcess("LINK"));
            try
            {
                var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.ConditionStream");
                Activator.CreateInstance(type, true);

                var output = InterpTests.RunLines(i => i.CmdInterpLoop(),
                    "LINK.ORIGIN MainSurface 1", "LINK.SUSPEND true", "LINK.SHOW");

                Assert.Contains("Setting Link diagnostic commands to act on link for MainSurface 1.", output);
                Assert.Contains("Link Suspended.", output);
                Assert.Contains("No Paths linked.", output);
            }
            finally
            {
                var link = root.RegisterProcess("LINK");
                if (link != null) root.RemoveCmd(link);
            }
        }
    }
}
