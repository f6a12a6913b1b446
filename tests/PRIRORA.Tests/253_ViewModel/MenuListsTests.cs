using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's menu lists: the lists the menu lists manager places in the soft key and
    /// event source menus build their menus, and long menus are split into folders.
    /// </summary>
    public class MenuListsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class UserKeysFunction : AssignerFunction
        {
            public UserKeysFunction()
                : base("EventManagerUserKeys", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(ValueEventArgs e) => SendToDisplays(e);

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static MenuListNode Branch(string listName, string branchName)
        {
            var type = typeof(MenuListExtensions).Assembly.GetType("ViewModel." + listName, true);
            var list = Activator.CreateInstance(type, true);
            return (MenuListNode)type.GetProperty(branchName).GetValue(list);
        }

        [Fact]
        public void FocusMenuListBuildsTheMenuSelectBranch()
        {
            var branch = Branch("FocusMenuList", "MenuSelectBranch");

            Assert.Equal("Menu Select", branch.DisplayString);
            var channelView = Assert.IsType<FunctionMenuListNode>(branch.ReadOnlyChildren[0]);
            Assert.Equal("ScreenPageMenuRootItemChannelView", channelView.Item.Name);
            Assert.Equal(AssignerFunctionLocation.FrontPanel, channelView.Item.Location);
            Assert.Contains(branch.ReadOnlyChildren, n => n.DisplayString == "Setup" && n.HasSubMenu);
        }

        [Fact]
        public void AddInMenuListBuildsTheStatusMessagesBranch()
        {
            var branch = Branch("AddInMenuList", "StatusFunctionsBranch");

            Assert.Equal("Status Messages", branch.DisplayString);
            var errorStatus = Assert.IsType<FunctionMenuListNode>(branch.ReadOnlyChildren[0]);
            Assert.Equal("StatusBarListenerOutput", errorStatus.Item.Name);
            Assert.Equal("Error Status Bar Message", errorStatus.Item.DisplayNameWithContext);
        }

        [Fact]
        public void CueRecallMenuListListsTheEventManagersEvents()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var function = new UserKeysFunction();
                var type = typeof(MenuListExtensions).Assembly.GetType("ViewModel.CueRecallMenuList", true);
                var list = Activator.CreateInstance(type, true);
                int changes = 0;
                type.GetEvent("MenuChanged").AddEventHandler(list, new EventHandler((s, e) => changes++));
                type.GetMethod("SetupMenu").Invoke(list, null);
                Assert.Null(type.GetProperty("EventSelectBranch").GetValue(list));

                var doors = new EventValueEventArgs(2, 102, "Doors", EventType.Generic, EventTriggerType.Any, true, false, true, true,
                    new List<EventSourceType>(), new List<EventDestinationType>(), int.MinValue);
                function.Show(new EventListValueEventArgs(new List<EventValueEventArgs> { doors }));

                Assert.Equal(1, changes);
                var branch = (MenuListNode)type.GetProperty("EventSelectBranch").GetValue(list);
                Assert.Equal("Event Select", branch.DisplayString);
                var item = Assert.IsType<FunctionMenuListNode>(Assert.Single(branch.ReadOnlyChildren)).Item;
                Assert.Equal("Doors", item.DisplayName);
                Assert.Equal("TriggerEvent", item.Name);
                Assert.Equal(doors.RoutingId, item.Regular);
            }
            finally
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }

        [Fact]
        public void EventLabelsBeingReadStayWholeWhenANewEventListArrives()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var function = new UserKeysFunction();
                var type = typeof(MenuListExtensions).Assembly.GetType("ViewModel.DockingPaneTreeActivityService", true);
                var tracker = Activator.CreateInstance(type, true);
                type.GetMethod("LoadActivity").Invoke(tracker, null);
                Func<int, string, EventValueEventArgs> evt = (id, name) => new EventValueEventArgs(id, 100 + id, name, EventType.Generic, EventTriggerType.Any, true, false, true, true,
                    new List<EventSourceType>(), new List<EventDestinationType>(), int.MinValue);
                function.Show(new EventListValueEventArgs(new List<EventValueEventArgs> { evt(1, "Doors"), evt(2, "Lights") }));

                var read = new List<string>();
                foreach (var label in (Dictionary<int, string>)type.GetProperty("AllLabels").GetValue(tracker))
                {
                    read.Add(label.Value);
                    if (read.Count == 1)
                    {
                        function.Show(new EventListValueEventArgs(new List<EventValueEventArgs> { evt(3, "Curtain") }));
                    }
                }

                Assert.Equal(new[] { "Doors", "Lights" }, read);
                Assert.Equal("Curtain", Assert.Single((Dictionary<int, string>)type.GetProperty("AllLabels").GetValue(tracker)).Value);
            }
            finally
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }

        [Fact]
        public void CueRecallMenuListWaitsForABuildBeforeDroppingTheBranch()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var function = new UserKeysFunction();
                var type = typeof(MenuListExtensions).Assembly.GetType("ViewModel.CueRecallMenuList", true);
                var list = Activator.CreateInstance(type, true);
                type.GetMethod("SetupMenu").Invoke(list, null);
                var doors = new EventValueEventArgs(2, 102, "Doors", EventType.Generic, EventTriggerType.Any, true, false, true, true,
                    new List<EventSourceType>(), new List<EventDestinationType>(), int.MinValue);
                var lights = new EventValueEventArgs(3, 103, "Lights", EventType.Generic, EventTriggerType.Any, true, false, true, true,
                    new List<EventSourceType>(), new List<EventDestinationType>(), int.MinValue);
                function.Show(new EventListValueEventArgs(new List<EventValueEventArgs> { doors }));
                Assert.NotNull(type.GetProperty("EventSelectBranch").GetValue(list));

                // The branch's getter builds under syncRoot; a label change meanwhile must wait.
                var node = type.GetField("eventSelectNode", BindingFlags.NonPublic | BindingFlags.Instance);
                var syncRoot = type.GetField("syncRoot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
                var change = new System.Threading.Thread(() => function.Show(new EventListValueEventArgs(new List<EventValueEventArgs> { doors, lights })));
                object nodeDuringBuild;
                lock (syncRoot)
                {
                    change.Start();
                    change.Join(500);
                    nodeDuringBuild = node.GetValue(list);
                }
                change.Join();

                Assert.NotNull(nodeDuringBuild);
                var branch = (MenuListNode)type.GetProperty("EventSelectBranch").GetValue(list);
                Assert.Equal(new[] { "Doors", "Lights" }, branch.ReadOnlyChildren.Cast<FunctionMenuListNode>().Select(n => n.Item.DisplayName));
            }
            finally
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }

        [Fact]
        public void MidiAutomationRangeMenuListBuildsTheModesOfEachBlock()
        {
            var type = typeof(MenuListExtensions).Assembly.GetType("ViewModel.MidiAutomationRangeMenuList", true);
            var list = Activator.CreateInstance(type, true);
            var branch = (MenuListNode)type.GetMethod("GetMidiAutomationRangeBranch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, null);

            Assert.Equal("Dynamic Automation", branch.DisplayString);
            var modes = branch.ReadOnlyChildren.Single(n => n.DisplayString == "Modes");
            Assert.Equal(new[] { "VCA", "Aux", "Fader", "Input", "Master", "Mute", "Pan", "Bus" }, modes.ReadOnlyChildren.Select(n => n.DisplayString));
            var vca = modes.ReadOnlyChildren[0].ReadOnlyChildren.Cast<FunctionMenuListNode>().Select(n => n.Item).ToList();
            Assert.Equal(7, vca.Count);
            Assert.Equal("AutomationModeVCA.Rollback", vca[0].Name);
            Assert.Equal("AutomationModeVCA.Snap/Rollback", vca[6].Name);
            Assert.All(vca, i => Assert.Equal("VCA", i.ContextDisplay));
        }

        [Fact]
        public void FrontPanelPaneMenuListFiresTheCueListsScenesInFoldersOfTwelve()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The solo buses' count comes from the ranges file in the config folder.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                var cues = Enumerable.Range(1, 14).Select(id => new CueValueEventArgs(false, id.ToString(), id, 100 + id, null, new InputActionEventArgs[0], new OutputActionEventArgs[0],
                    "Scene " + id, 0, null, default(CueGroupId), "", false)).ToList();
                var cueList = new CueNavigatorValueEventArgs(1, 1, null, false, cues, false, false, false, false, new bool[0], false, false,
                    new bool[0], false, false, new List<bool>(), false, false, default(CueLockMode), 0, 0, false);
                var type = typeof(MenuListExtensions).Assembly.GetType("PRIRORA.ViewModel.FrontPanelPaneMenuList", true);
                var list = Activator.CreateInstance(type, true);
                type.GetMethod("RegisterCueList").Invoke(list, new object[] { cueList });
                var root = (MenuListNode)type.GetMethod("GetFrontPanelBranch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, null);

                Assert.Equal("Console Functions", root.DisplayString);
                var fire = root.ReadOnlyChildren.Single(n => n.DisplayString == "Automation").ReadOnlyChildren[0];
                Assert.Equal("Fire Scene", fire.DisplayString);
                Assert.Equal(new[] { "1-12", "13-24" }, fire.ReadOnlyChildren.Select(n => n.DisplayString));
                var last = Assert.IsType<FunctionMenuListNode>(fire.ReadOnlyChildren[1].ReadOnlyChildren.Last()).Item;
                Assert.Equal("14:Scene 14", last.DisplayName);
                Assert.Equal("FireScene", last.Name);
                Assert.Equal(114, last.Regular);
            }
            finally
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }

        [Fact]
        public void FragmentNodeItemsSplitsALongMenuIntoFolders()
        {
            var node = new MenuListNode("Events");
            for (int i = 1; i <= 30; i++)
            {
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("E" + i, "TriggerEvent", AssignerRegularity.PerEvent, i, 0, AssignerFunctionLocation.AudioServer, false)));
            }

            var split = node.FragmentNodeItems(null, 12);

            Assert.Equal("Events", split.DisplayString);
            Assert.Equal(new[] { 12, 12, 6 }, split.ReadOnlyChildren.Select(f => f.ReadOnlyChildren.Count).ToArray());
            Assert.Equal("E13", split.ReadOnlyChildren[1].ReadOnlyChildren[0].DisplayString);
        }
    }
}
