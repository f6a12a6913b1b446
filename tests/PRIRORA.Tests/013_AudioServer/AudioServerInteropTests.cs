using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The "Interop" start step (the scrambled AssistantDesigner): the INTEROP commands put the console into interop
    /// mode, through the system capabilities, and take it out again. The test takes away the INTEROP level the step
    /// adds and leaves the mode as it found it.
    /// </summary>
    [Collection("Console")]
    public class AudioServerInteropTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheInteropCommandsEnterAndLeaveInteropMode()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null) new TestAssigner();
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);
            Assert.Null(root.RegisterProcess("INTEROP"));
            // The step runs in the server, whose project server and client the start has made; the test makes them
            // for the step and puts the project back as it was.
            var project = Singleton<Project>.Instance;
            var clientProperty = typeof(Project).GetProperty("Client");
            var serverProperty = typeof(Project).GetProperty("Server");
            var clientBefore = project.Client;
            var serverBefore = project.Server;
            try
            {
                if (serverBefore == null) serverProperty.SetValue(project, new Server());
                if (clientBefore == null)
                {
                    var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new List<string> { "InteropDisables" });
                    clientProperty.SetValue(project, client);
                }
                var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.AssistantDesigner");
                var designer = typeof(Singleton<>).MakeGenericType(type).GetProperty("Instance").GetValue(null);
                var inMode = type.GetProperty("ViewStore");

                var entered = InterpTests.RunLines(i => i.CmdInterpLoop(), "INTEROP.INTEROP true", "INTEROP.SHOW");
                Assert.Contains("Console has been put into interop mode.", entered);
                Assert.Contains("Console is currently in interop mode.", entered);
                Assert.True((bool)inMode.GetValue(designer));
                Assert.True(Singleton<SystemCapabilitiesManager>.Instance.InInteropMode);

                var left = InterpTests.RunLines(i => i.CmdInterpLoop(), "INTEROP.INTEROP false", "INTEROP.SHOW");
                Assert.Contains("Console has been taken out of interop mode.", left);
                Assert.Contains("Console is currently not in interop mode.", left);
                Assert.False((bool)inMode.GetValue(designer));
                Assert.False(Singleton<SystemCapabilitiesManager>.Instance.InInteropMode);
            }
            finally
            {
                clientProperty.SetValue(project, clientBefore);
                serverProperty.SetValue(project, serverBefore);
                var level = root.RegisterProcess("INTEROP");
                if (level != null) root.RemoveCmd(level);
            }
        }
    }
}
