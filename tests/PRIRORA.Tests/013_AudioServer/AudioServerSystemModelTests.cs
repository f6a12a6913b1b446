using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IpMidi;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IpMidi;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's start steps "System Capabilities" and "IP MIDI": the system model, the
    /// model monitors that follow it, and the ipMIDI port mode rule.
    /// </summary>
    [Collection("Console")]
    public class AudioServerSystemModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Export(typeof(GlobalController)), PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class ModelController : GlobalController
        {
        }

        /// <summary>A model monitor as the program composes them, noting each model it is given.</summary>
        private sealed class TestModelMonitor : SystemModelMonitor
        {
            public readonly List<Model> Models = new List<Model>();
            public ModelController Controller;
            // The program's monitors stay subscribed for good; this one is stopped when its test ends.
            public bool Stopped;

            protected override void UpdateConfigurationAccordingToModel()
            {
                if (Stopped)
                    return;
                Models.Add(Singleton<SystemModel>.Instance.CurrentModel);
                Controller = GetGlobalIOController<ModelController>();
            }
        }

        /// <summary>The system model as the server's first start step makes it.</summary>
        private static SystemModel TheSystemModel()
        {
            // The model is kept in the console settings file, under the platform's config folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            _ = Singleton<SystemCapabilitiesManager>.Instance;
            return Singleton<SystemModel>.Instance;
        }

        [Fact]
        public void SettingTheModelRaisesModelChangedOnceAndTheModelMonitorsFollowIt()
        {
            var systemModel = TheSystemModel();
            Model original = systemModel.CurrentModel;
            Model target = original == Model.L300 ? Model.L500 : Model.L300;
            int changes = 0;
            void OnChanged(object sender, System.EventArgs e) => changes++;

            using (var container = new CompositionContainer(new TypeCatalog(typeof(GlobalController.Importer), typeof(ModelController))))
            {
                var monitor = new TestModelMonitor();
                container.ComposeParts(monitor);
                Assert.Equal(new List<Model> { original }, monitor.Models);
                Assert.NotNull(monitor.Controller);

                systemModel.ModelChanged += OnChanged;
                try
                {
                    systemModel.SetModel(target);

                    Assert.Equal(1, changes);
                    Assert.Equal(target, systemModel.CurrentModel);
                    Assert.Equal(new List<Model> { original, target }, monitor.Models);
                }
                finally
                {
                    systemModel.ModelChanged -= OnChanged;
                    monitor.Stopped = true;
                    systemModel.SetModel(original);
                }
            }
        }

        /// <summary>
        /// A model of another system family is not taken: the live console falls back to its
        /// default model.
        /// </summary>
        [Fact]
        public void AModelOfAnotherFamilyGivesTheFamilysDefaultModel()
        {
            var systemModel = TheSystemModel();
            Model original = systemModel.CurrentModel;
            try
            {
                systemModel.SetModel(Model.BroadcastT80);

                Assert.Equal(Model.L550, systemModel.CurrentModel);
            }
            finally
            {
                systemModel.SetModel(original);
            }
        }

        [Fact]
        public void TheServersIpMidiRuleInhibitsEveryModeButTheOneAPortServes()
        {
            var manager = Singleton<IpMidiManager>.Instance;
            var previous = manager.MidiPortModeInhibitor;
            manager.CreateIpMidiPorts(new IpMidiPortModeInhibitor());
            try
            {
                var rule = manager.MidiPortModeInhibitor;
                Assert.False(rule.PortModeIsInhibited(manager.GetIpMidiPort(1).PortMode, MidiPortMode.Daw));
                Assert.True(rule.PortModeIsInhibited(MidiPortMode.Timecode, MidiPortMode.Daw));
                Assert.False(rule.PortModeIsInhibited(MidiPortMode.Daw, MidiPortMode.Daw));
            }
            finally
            {
                manager.CreateIpMidiPorts(previous);
            }
        }
    }
}
