using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The start's "Fader Group Manager" step (the scrambled ConditionStack): its GROUPS commands set and remove a
    /// channel's fader group master among the paths the "Paths" step built. The path builder and block builder,
    /// registered once per process, the process's assigner and the GROUPS level the manager adds are put back as they were.
    /// </summary>
    [Collection("Console")]
    public class AudioServerFaderGroupManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void AChannelGetsAMasterRefusesACircleAndLosesTheMaster()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            // A fresh assigner, so the path functions made here do not clash with other tests' ones.
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            EarlyStaticConstruction.ConstructThem();
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);
            Assert.Null(root.RegisterProcess("GROUPS"));
            var pathStore = new PathStoreScope();
            try
            {
                pathStore.InsertPaths(AssignerRegularity.PerChan);
                var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.ConditionStack");
                Activator.CreateInstance(type, true);
                int slave = AssignerRegularity.PerChan.Min();
                int master = slave + 1;

                var output = InterpTests.RunLines(i => i.CmdInterpLoop(),
                    $"GROUPS.SETChanmaster {slave} {master}", $"GROUPS.SETChanmaster {master} {slave}",
                    $"GROUPS.SHOWChan {slave}", $"GROUPS.RemoveChanmaster {slave} {master}", $"GROUPS.SHOWChan {master}");

                Assert.Contains($"Unable to Set {slave} as a master of {master}", output);
                Assert.Contains($"Chan {slave} has master:{Environment.NewLine}  PerChan {master}", output);
                Assert.Contains($"Chan {master} has master:{Environment.NewLine}  None{Environment.NewLine}Slaves:{Environment.NewLine}  None", output);
            }
            finally
            {
                var groups = root.RegisterProcess("GROUPS");
                if (groups != null) root.RemoveCmd(groups);
                pathStore.Dispose();
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
