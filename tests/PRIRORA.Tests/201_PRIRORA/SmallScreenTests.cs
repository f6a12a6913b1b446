using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SmallScreen.Data;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SmallScreen
{
    /// <summary>
    /// The small screen's soft key panels loaded in an assigner scope: the names and indices their
    /// controls are built under, which the console's control assignments are looked up by. (The
    /// panels with real-value controls, talkback and channel inputs and the auto-mix band, build
    /// UIFramework's RealValueViewModel, which needs WPF at run time, so they are not run here.)
    /// </summary>
    public class SmallScreenTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class TextFunction : AssignerFunction
        {
            public TextFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void SendText(string text) => SendToDisplays(new TextValueEventArgs(text));

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        // The panel registers its controls with the process's assigner, so it is built and loaded once.
        private static readonly Lazy<SSVcaMgVm> s_vcaMgPanel = new Lazy<SSVcaMgVm>(() =>
        {
            var unused = s_assigner.Value;
            var panel = new SSVcaMgVm();
            panel.Load();
            return panel;
        });

        private static int s_next;

        private static string Unique(string name) => name + ".201." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix)
        {
            var unused = s_assigner.Value;
            return new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };
        }

        [Fact]
        public void Keypad_buttons_bind_the_ten_keys_under_one_name_with_indices_one_to_ten()
        {
            var prefix = Unique("Kp");
            var keypad = new KeypadButtonsViewModel();
            keypad.LoadInScope(Scope(prefix));

            Assert.Equal(10, keypad.KeypadButtons.Length);
            for (var i = 0; i < 10; i++)
            {
                Assert.Equal(prefix + "KeypadButton.Switch", keypad.KeypadButtons[i].ControlId.Name);
                Assert.Equal(i + 1, keypad.KeypadButtons[i].ControlId.Index);
            }
        }

        [Fact]
        public void User_buttons_bind_the_ten_keys_under_their_own_name_with_indices_one_to_ten()
        {
            var prefix = Unique("Ub");
            var buttons = new UserButtonsViewModel();
            buttons.LoadInScope(Scope(prefix));

            Assert.Equal(prefix + "UserButton.Switch", buttons.UserButtons[0].ControlId.Name);
            Assert.Equal(1, buttons.UserButtons[0].ControlId.Index);
            Assert.Equal(10, buttons.UserButtons[9].ControlId.Index);
        }

        [Fact]
        public void The_vca_and_mute_group_panel_binds_its_vcas_and_groups_at_regular_one_of_its_root_regularity()
        {
            var assigner = s_assigner.Value;
            var panel = s_vcaMgPanel.Value;
            var fifth = panel.VcasVm.Vcas[4];
            var name = new TextFunction(Unique("Name"));
            assigner.AssignById(fifth.Name.ControlId, name.Id);

            name.SendText("Drums");

            Assert.Equal(36, panel.VcasVm.Vcas.Count);
            Assert.Equal("VCADetails.Name", fifth.Name.ControlId.Name);
            Assert.Equal(5, fifth.Name.ControlId.Index);
            Assert.Equal(1, fifth.Name.ControlId.Regular);
            Assert.Equal(AssignerRegularity.PerConsole, fifth.Name.ControlId.Regularity);
            Assert.Equal("VcaBayPaging", panel.VcasVm.VcaPaging.ControlId.Name);
            Assert.Equal(Enumerable.Range(1, 10), panel.MuteGroupVm.MuteGroups.Select(group => group.Select.ControlId.Index));
            Assert.Equal(1, panel.MuteGroupVm.MuteGroups[0].Select.ControlId.Regular);
            Assert.Equal("Drums", fifth.Name.Value);
        }

        [Fact]
        public void The_vca_and_mute_group_panel_built_as_the_data_root_builds_it_stands_in_the_small_screen_groups()
        {
            // The small screen's control tree as its group creator builds it (ConfigInvokerDriveConverter),
            // and the panel as its data root builds it (NetworkInfoDriveConverter: no arguments).
            Type builderType = typeof(SSVcaMgVm).Assembly.GetType("SmallScreen.ConfigInvokerDriveConverter");
            builderType.GetMethod("PublishDockingPane", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Activator.CreateInstance(builderType, true), null);
            var panel = s_vcaMgPanel.Value;

            ControlGroup fifthVca = GroupManager.Instance.GetControlGroupDictionary().Values.Single(group => group.Id.Name == "VCADetailGroup" && group.Id.Index == 5);
            ControlId name = panel.VcasVm.Vcas[4].Name.ControlId;
            Assert.Equal(fifthVca.Id.Regularity, name.Regularity);
            Assert.Contains(fifthVca.GetControlIds(), id => id.Name == name.Name && id.Regularity == name.Regularity && id.Regular == name.Regular && id.Index == name.Index);
        }

        [Fact]
        public void The_bus_pages_ask_the_audio_servers_functions_of_the_paged_bus()
        {
            // Channel 1's aux send pages as the group builder builds them (EditDockingPane), paged to aux 3,
            // on a fresh assigner and path number map viewer (the test run's put back after), beside the
            // aux paths the audio server's own path store makes.
            if (PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.Unset)
                PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            FieldInfo theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
            object viewerBefore = theViewer.GetValue(null), assignerBefore = theAssigner.GetValue(null);
            // The group manager keeps the first group stored under an id (PublishDockingPane builds the same pages).
            var groups = (System.Collections.Generic.Dictionary<ulong, FunctionGroup>)typeof(GroupManager)
                .GetField("functionGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            var groupsBefore = groups.ToList();
            groups.Clear();
            try
            {
                theViewer.SetValue(null, null);
                TheAssigner assigner;
                lock (typeof(TheAssigner))
                {
                    theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                new PathNumMapViewer();
                using (var paths = new PRIRORA.Tests.AudioServer.PathStoreScope())
                    paths.InsertPaths(AssignerRegularity.PerAux);

                Type builderType = typeof(SSVcaMgVm).Assembly.GetType("SmallScreen.ConfigInvokerDriveConverter");
                var paging = new PRIRORA.GraphicsAssignerLib.PagingFunction(Unique("Paging"), AssignerRegularity.PerConsole, 0, 0, "Aux", AssignerRegularity.PerAux, Unique("Range"));
                builderType.GetMethod("EditDockingPane", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Activator.CreateInstance(builderType, true),
                    new object[] { new FunctionGroupSpecifier(AssignerRegularity.PerChan, 1, 0), AssignerRegularity.PerAux, paging });
                var page = GroupManager.Instance.FindFunctionGroup(new FunctionGroupId("BDFunctions.PerAux.Gain", AssignerRegularity.PerChan, 1, 0));
                typeof(PRIRORA.GraphicsAssignerLib.BusPageFunctionGroup).GetMethod("OnPageChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { AssignerRegularity.PerAux, 3 });
                MethodInfo map = typeof(FunctionGroup).GetMethod("MapFunctionId", BindingFlags.NonPublic | BindingFlags.Instance);
                var asked = page.GetFunctionIds().Take(5).Select(id => (FunctionId)map.Invoke(page, new object[] { id })).ToList();

                // The in-use LED and the title are the paged bus path's own, which the audio server's path makes
                // (014's Path); the route switch and level are the channel's route to that bus (013's ComponentHelper).
                Assert.Equal(new[] { "PathInUse PerAux 3 0 AudioServer", "PerAuxRouteIn PerChan 1 3 AudioServer", "PerAuxRouteGain PerChan 1 3 AudioServer",
                    "PerAuxRouteGain PerChan 1 3 AudioServer", "PathLabel PerAux 3 0 AudioServer" },
                    asked.Select(id => id.Name + " " + id.Regularity + " " + id.Regular + " " + id.Index + " " + ((id as NetworkFunctionId)?.Location ?? AssignerFunctionLocation.Here)));
                Assert.NotNull(((IAssignerInternals)assigner).FindFunctionLocally("PathInUse", asked[0].Regularity, asked[0].Regular, asked[0].Index));
            }
            finally
            {
                theViewer.SetValue(null, viewerBefore);
                groups.Clear();
                foreach (var group in groupsBefore)
                    groups.Add(group.Key, group.Value);
                lock (typeof(TheAssigner))
                    theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void The_mute_group_activation_panel_binds_one_recall_switch_per_mute_group_by_index()
        {
            // The mute group count is read from the config folder, which needs a platform (as the
            // other parts' tests set it).
            if (PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.Unset)
                PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            var prefix = Unique("Mg");
            var panel = new MuteGroupActivationPanelVm();
            var scope = Scope(prefix);
            scope.Index = 7;
            panel.LoadInScope(scope);

            Assert.NotEmpty(panel.MuteGroups);
            Assert.Equal(AssignerRegularity.PerMuteGroup.Max(), panel.MuteGroups.Length);
            Assert.Equal(Enumerable.Range(1, panel.MuteGroups.Length), panel.MuteGroups.Select(group => group.ControlId.Index));
            Assert.All(panel.MuteGroups, group => Assert.Equal(prefix + "MuteGroupRecall", group.ControlId.Name));
            Assert.Equal(7, scope.Index);
        }
    }
}
