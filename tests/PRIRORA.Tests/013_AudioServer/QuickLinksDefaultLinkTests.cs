using System;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The quick links (ConditionStream, made by the start's "Quick Links" step): a link per local and remote
    /// surface, numbered from 1, and the link the commands act on at first is the first local surface's.
    /// </summary>
    public class QuickLinksDefaultLinkTests
    {
        [Fact]
        public void The_commands_act_on_the_first_local_surfaces_link_at_first()
        {
            // The surfaces' counts are read from the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);
            try
            {
                Type linksType = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.ConditionStream", true);
                object links = Activator.CreateInstance(linksType, true);

                object current = linksType.GetMethod("IncreaseFunction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(links, null);

                Assert.NotNull(current);
                Assert.Equal((int)(short)new SurfaceId(ConnectivityMode.MainSurface, 1), (int?)current.GetType().GetProperty("DeployCommand").GetValue(current));
            }
            finally
            {
                // The links register their command level; it is taken away again, as the other quick link test expects none.
                var link = root.RegisterProcess("LINK");
                if (link != null) root.RemoveCmd(link);
            }
        }
    }
}
