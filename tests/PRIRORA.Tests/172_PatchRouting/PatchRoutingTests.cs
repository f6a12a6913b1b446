using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;
using Path = System.IO.Path;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.Tests.PatchRouting
{
    /// <summary>
    /// The patch file commands as the program adds them (PatchRouting's diagnostics level), on the
    /// routing engine of the routing tests with console channel 1 (sub host Channel, input A) on
    /// this node's own host, patched from one of the host's own inputs.
    /// </summary>
    public class PatchRoutingTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Component ChannelInput;

        static PatchRoutingTests()
        {
            RoutingFixture.Router.ToString();
            // The bulk I/O device manager, which the program composes, is asked for the sources of
            // bulk I/O devices.
            PRIRORA.Tests.BulkIO.BulkIOFixture.Devices.ToString();
            var here = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            var slot = new Slot(RoutingFixture.LocalSubHost(here, 3, "Channels"), 1, "1");
            var inputA = new Io(slot, 1, IoStyle.Destination, "Input A", Signals.Audio, 1);
            ChannelInput = new Component(inputA, 1, "1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(slot);
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            PRIRORA.PatchRouting.Diagnostics.Init.Build();
        }

        /// <summary>
        /// The program creates the console model and path number viewers at start-up (each may be
        /// made once); the information block reads the one, the channel translation the other. The
        /// model viewer is the one the tests share; the number viewer is made for the command, with
        /// the channels' map as the audio server publishes it, and let go after it.
        /// </summary>
        private static string RunWithStartupViewers(string line)
        {
            Assert.NotNull(ConsoleModelViewer.Made);
            using (new PathNumMapFixture(AssignerRegularity.PerChan))
            {
                return Run(line);
            }
        }

        private static string Run(string line)
        {
            var output = new StringWriter();
            var oldIn = Console.In;
            var oldOut = Console.Out;
            try
            {
                Console.SetIn(new StringReader(line + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        private static string TempCsv()
        {
            return Path.Combine(Path.GetTempPath(), "PatchRouting" + Guid.NewGuid().ToString("N") + ".csv");
        }

        [Fact]
        public void ExportWritesTheInformationBlockThenOneRowPerChannelInputWithItsNameAndPatchedSource()
        {
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn1, ChannelInput));
            PRIRORA.PatchRouting.PatchChannelNameRegistry.Instance.AddOrUpdateDisplayNameForChannel(1, AssignerRegularity.PerChan, "Kick");
            string path = TempCsv();
            try
            {
                string output = RunWithStartupViewers("PatchRouting.EXPort " + path);

                string[] lines = File.ReadAllLines(path);
                Assert.True(lines.Length > 0, output);
                Assert.Equal("[Information]", lines[0]);
                Assert.Contains("DataVersion=V1.0", lines);
                int data = Array.IndexOf(lines, "[PatchData]");
                Assert.True(data > 1);
                Assert.Equal(string.Empty, lines[data - 1]);
                Assert.True(lines.Length > data + 1, output);
                Assert.Equal("Ch #,Ch Leg,Ch Name,Input A Device,Input A Route,Device Type", lines[data + 1]);
                Assert.True(lines.Length > data + 2, output);
                Assert.Equal("1,,Kick,,,Local", lines[data + 2]);
            }
            finally
            {
                File.Delete(path);
                Router.Instance.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn1.Address, ChannelInput.Address, "test");
            }
        }

        [Fact]
        public void ImportOfAFileOfAnotherVersionChangesNoRoute()
        {
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn2, ChannelInput));
            string path = TempCsv();
            try
            {
                File.WriteAllLines(path, new[]
                {
                    "[Information]", "DataVersion=V2.0", string.Empty, "[PatchData]",
                    "Ch #,Ch Leg,Ch Name,Input A Device,Input A Route,Device Type", "1,,,none,none,Local",
                });
                Run("PatchRouting.IMPort " + path);

                Assert.NotNull(RouteDatabase.Instance.GetRoute(RoutingFixture.HereIn2.Address, ChannelInput.Address));
            }
            finally
            {
                File.Delete(path);
                Router.Instance.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn2.Address, ChannelInput.Address, "test");
            }
        }

        /// <summary>
        /// Applies the imported patch list (source, destination pairs, in file order) as the importer
        /// does, through PatchRouting's route applier.
        /// </summary>
        private static void ApplyPatches(params Address[][] patches)
        {
            Assembly patchRouting = typeof(PRIRORA.PatchRouting.PatchRoutingImporter).Assembly;
            Type pairType = patchRouting.GetType("PatchRouting.WindowQueueDriveConverter", true);
            var pairs = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(pairType));
            foreach (Address[] patch in patches)
                pairs.Add(Activator.CreateInstance(pairType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { patch[0], patch[1] }, null));
            object applier = Activator.CreateInstance(patchRouting.GetType("PatchRouting.TemplateInvokerDriveConverter", true), true);
            applier.GetType().GetMethod("CheckComponent").Invoke(applier, new object[] { pairs });
        }

        [Fact]
        public void ImportedChannelClearedByALaterRowEndsUnpatchedThoughAnEarlierRowRoutesIt()
        {
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn2, ChannelInput));
            try
            {
                ApplyPatches(new[] { RoutingFixture.HereIn1.Address, ChannelInput.Address },
                             new[] { Address.FullyMasked, ChannelInput.Address });

                Assert.Empty(RouteDatabase.Instance.GetRoutesToOrFrom(ChannelInput.Address));
            }
            finally
            {
                Router.Instance.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn1.Address, ChannelInput.Address, "test");
                Router.Instance.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn2.Address, ChannelInput.Address, "test");
            }
        }

        [Fact]
        public void ImportedChannelKeepsItsRouteWhenALaterRowNamesItsSourceAfterAnEarlierRowNamesAnother()
        {
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn2, ChannelInput));
            try
            {
                ApplyPatches(new[] { RoutingFixture.HereIn1.Address, ChannelInput.Address },
                             new[] { RoutingFixture.HereIn2.Address, ChannelInput.Address });

                Assert.NotNull(RouteDatabase.Instance.GetRoute(RoutingFixture.HereIn2.Address, ChannelInput.Address));
                Assert.Null(RouteDatabase.Instance.GetRoute(RoutingFixture.HereIn1.Address, ChannelInput.Address));
            }
            finally
            {
                Router.Instance.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn1.Address, ChannelInput.Address, "test");
                Router.Instance.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn2.Address, ChannelInput.Address, "test");
            }
        }
    }
}
