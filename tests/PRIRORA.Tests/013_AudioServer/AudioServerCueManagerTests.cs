using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The cue manager (013's CueManager, the start's "Automation" step) makes its cue list with one cue, which is
    /// current, and registers its project items, the "Cue List" among them.
    /// </summary>
    public class AudioServerCueManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void MakesItsCueListAndRegistersItsProjectItem()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
            // The model singletons are made on the shared assigner before this test swaps in its own.
            _ = PRIRORA.Tests.RalneRenPlatform.ConsoleModelViewer.Made;
            var assignerField = typeof(Assigner).GetField("_theAssigner", Static);
            var clientProperty = typeof(Project).GetProperty("Client");
            var serverProperty = typeof(Project).GetProperty("Server");
            var itemsField = typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", Static);
            var assigner = assignerField.GetValue(null);
            var items = itemsField.GetValue(null);
            var viewerField = typeof(SystemSettingsViewer).GetField("sm_TheSettingsViewer", Static);
            var viewerBefore = viewerField.GetValue(null);
            var projectClient = Singleton<Project>.Instance.Client;
            var projectServer = Singleton<Project>.Instance.Server;
            var platform = ProcessUtil.SoftwarePlatform;
            CueManager manager = null;
            try
            {
                // The filters' regularity tables are read from the platform's config folder.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                // The cues' routing domains sit under the scene sub host of the node's local host.
                PRIRORA.Tests.ConsoleIO.LocalTriggerIORegistryTests.Registry();
                // A fresh assigner, so the manager's navigator functions do not stay registered beside other tests' ones.
                lock (typeof(Assigner))
                {
                    assignerField.SetValue(null, null);
                    new TestAssigner();
                }
                var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.PathProcessing.ToString(), "Project Snapshot", "Changes Snapshot", "Cue#", "Cue List" });
                // The protect filter keeps its showfile switches in the path processing storage item.
                new GenericStorageProjectItemDictionary(client);
                clientProperty.SetValue(Singleton<Project>.Instance, client);
                // The project server only as the store of the callbacks the manager adds (no service opened).
                var server = (Server)FormatterServices.GetUninitializedObject(typeof(Server));
                typeof(Server).GetProperty("Callbacks").SetValue(server, new ProjectCallbacks());
                serverProperty.SetValue(Singleton<Project>.Instance, server);

                // The settings viewer with the received timecode frame rate the manager follows (no licence viewer).
                var viewer = (SystemSettingsViewer)FormatterServices.GetUninitializedObject(typeof(SystemSettingsViewer));
                typeof(SystemSettingsViewer).GetField("m_ReceivedTimecodeFrameRateSettingViewer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer,
                    new FrameRateSettingViewer(new NetworkFunctionId("ReceivedFrameRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)));
                viewerField.SetValue(null, viewer);

                manager = (CueManager)Activator.CreateInstance(typeof(CueManager), true);

                Assert.Equal(manager.CurrentCue.UniqueId, manager.CurrentCueId);
                client.SetReadyForLoadOrSave();
                Assert.Contains("Cue List", ((IProjectClient)client).GetPermanentProjectItemsNames());
            }
            finally
            {
                if (manager != null)
                {
                    // The cues are taken away again (their routing domains and handlers).
                    typeof(CueManager).GetMethod("ConnectCondition", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { false });
                    Interp.Instance.FindOrAddLevel("AUTO").RemoveCmd((CmdLevel)typeof(CueManager).GetField("activeNode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager));
                }
                serverProperty.SetValue(Singleton<Project>.Instance, projectServer);
                viewerField.SetValue(null, viewerBefore);
                lock (typeof(Assigner))
                    assignerField.SetValue(null, assigner);
                itemsField.SetValue(null, items);
                clientProperty.SetValue(Singleton<Project>.Instance, projectClient);
                ProcessUtil.SetSoftwarePlatform(platform);
            }
        }
    }
}
