using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.ScreenPage;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.ScreenPage
{
    /// <summary>
    /// The screen page menu: a soft key of a setup options page opens that page through the menu
    /// history, setting each menu level on its way (root Setup, setup Options, the page).
    /// </summary>
    public class LiveScreenPageMenuSetupTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theSettingsViewer = typeof(PhysicalModelSettingViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);

        static LiveScreenPageMenuSetupTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static EventAssignerControl Watch(Assigner assigner, string name, List<ValueEventArgs> shown)
        {
            var control = new EventAssignerControl("LiveScreenPageMenuSetupTests." + name, AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => shown.Add(e);
            assigner.AssignById(control, new FunctionId(name, AssignerRegularity.PerConsole, 0, 0));
            return control;
        }

        [Fact]
        public void A_setup_options_soft_key_opens_its_page_through_every_menu_level()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object settingsViewerBefore = s_theSettingsViewer.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                new PhysicalModelSettingViewer();
                new LiveScreenPageMenuSetup().CreateSoftKeyFunctions();

                var root = new List<ValueEventArgs>();
                Watch(assigner, "ScreenPageMenuRootItem", root);
                var options = new List<ValueEventArgs>();
                Watch(assigner, "ScreenPageMenuSetupOptionsItem", options);
                var softKey = Watch(assigner, "ScreenPageFullSetupOptionsItemSurface", new List<ValueEventArgs>());

                softKey.Send(SwitchValueEventArgs.Press);

                Assert.Equal(ScreenPageMenuRootItem.Setup, ((EnumValueEventArgs<ScreenPageMenuRootItem>)root[root.Count - 1]).EnumValue);
                Assert.Equal(ScreenPageMenuSetupOptionsItem.Surface, ((EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>)options[options.Count - 1]).EnumValue);
            }
            finally
            {
                lock (typeof(Assigner)) s_theAssigner.SetValue(null, assignerBefore);
                s_theSettingsViewer.SetValue(null, settingsViewerBefore);
            }
        }
    }
}
