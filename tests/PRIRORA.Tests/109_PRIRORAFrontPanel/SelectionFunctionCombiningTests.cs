using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The selection combining builder's rake function: a press on the selected mute group's select
    /// selects it and chooses the function panel's mute group page.
    /// </summary>
    public class SelectionFunctionCombiningTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static SelectionFunctionCombiningTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static EventAssignerControl Watch(Assigner assigner, string name, AssignerRegularity regularity, List<LedValueEventArgs> shown)
        {
            var control = new EventAssignerControl("SelectionFunctionCombiningTests." + name, regularity, 0, 0);
            control.DisplayChanged += (s, e) => shown.Add(e as LedValueEventArgs);
            assigner.AssignById(control, new FunctionId(name, regularity, 0, 0));
            return control;
        }

        [Fact]
        public void PressingTheSelectedMuteGroupSelectsItAndChoosesTheMuteGroupPage()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                new ToggleSwitchFunction("SelectedMuteGroup", AssignerRegularity.PerMatrixChan, 0, 0);
                new ToggleSwitchFunction("SelectFunctionPanelMuteGroupMuteGroupPage", AssignerRegularity.PerConsole, 0, 0);
                var type = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig.GroupBuilders.SelectionFunctionCombining", true);
                ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();

                var page = new List<LedValueEventArgs>();
                Watch(assigner, "SelectFunctionPanelMuteGroupMuteGroupPage", AssignerRegularity.PerConsole, page);
                var rake = new List<LedValueEventArgs>();
                var control = Watch(assigner, "SelectedMuteGroupAndSelectFPMuteGroupPage", AssignerRegularity.PerMatrixChan, rake);

                control.Send(SwitchValueEventArgs.Press);

                Assert.Equal(LedStatus.On, rake[rake.Count - 1].LedStatus);
                Assert.Equal(LedStatus.On, page[page.Count - 1].LedStatus);
            }
            finally
            {
                lock (typeof(Assigner)) s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
