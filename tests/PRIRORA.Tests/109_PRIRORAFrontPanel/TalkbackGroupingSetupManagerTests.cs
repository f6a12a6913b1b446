using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel
{
    /// <summary>
    /// The front panel's start makes the talkback grouping setup manager (internal: made by name, as the start
    /// makes it): one assign switch per talkback group, at most one on, each taking the tiles' select switches.
    /// </summary>
    public class TalkbackGroupingSetupManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static TalkbackGroupingSetupManagerTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void OneTalkbackGroupIsAssignedAtATimeAndASelectSwitchTakenElsewhereEndsIt()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            // The program registers the showfile storage items with its project client at start.
            if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
            }
            var type = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.TalkbackGroupingSetupManager", true);
            Activator.CreateInstance(type, true);

            var leds = new List<List<ValueEventArgs>>();
            var switches = new List<EventAssignerControl>();
            foreach (int group in AssignerRegularity.PerTalkbackGroup.AllRegulars())
            {
                var shown = new List<ValueEventArgs>();
                var control = new EventAssignerControl("TalkbackGroupAssignTest", AssignerRegularity.PerTalkbackGroup, group, 0);
                control.DisplayChanged += (s, e) => shown.Add(e);
                Assigner.TheAssigner.AssignById(control, new FunctionId("TalkbackGroupAssign", AssignerRegularity.PerTalkbackGroup, group, 0));
                leds.Add(shown);
                switches.Add(control);
            }
            Func<int, bool> lit = i => ((LedValueEventArgs)leds[i].Last()).LedStatus != LedStatus.Off;

            switches[1].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.True(lit(1));
            switches[2].Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.False(lit(1));
            Assert.True(lit(2));

            // Another job takes the tiles' select switches: the group's assignment switches off.
            TileSelectSwitchManager.Instance.Assign("TalkbackGroupingTestOther", 0, false, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here);
            Assert.False(lit(2));
        }
    }
}
